// Stand-in for the Maps host's exception for rejected user input.
using System;

namespace Maps.Plugins.ViewModels
{
    public class ValidationException : Exception
    {
        public ValidationException(string message)
            : base(message)
        {
        }
    }
}
