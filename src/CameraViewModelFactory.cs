using System.Collections.Generic;
using System.Linq;

using Rendario.Applications.Perseus.Plugin.TEM.Manager;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <summary>
    /// this is a factory class to create camera view model
    /// </summary>
    public static class CameraViewModelFactory
    {
        public static CameraViewModel[] Create(IEnumerable<ICameraModel> models)
        {
            // The result is materialized at once, so each call builds new view models, and each
            // one subscribes to its model.
            return models.Select(Create).ToArray();
        }

        /// <summary>
        /// a creator to create camera view models
        /// </summary>
        /// <param name="model">a generic camera model</param>
        /// <returns>a specific camera view model</returns>
        public static CameraViewModel Create(ICameraModel model)
        {
            // Cases are tested in order, so a model implementing several camera interfaces gets
            // the first match. Anything else, including null, falls to the generic view model.
            switch (model)
            {
                case ICetaCameraModel cetaModel:
                    return new CetaCameraViewModel(cetaModel);
                case IFalconEcCameraModel falconModel:
                    return new FalconEcCameraViewModel(falconModel);
                case IBioQuantumCameraModel bioQuantumCameraModel:
                    return new BioQuantumCameraViewModel(bioQuantumCameraModel);
                default:
                    return new GenericCameraViewModel(model);
            }
        }
    }
}
