// Stand-in for the Maps host's notifications: pipelines that keep the messages posted to them.
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces.Services.NotificationsService
{
    public interface INotificationPipeline
    {
        string Name { get; }

        void Notify(string message);
    }

    public interface INotificationsService
    {
        INotificationPipeline OpenPipeline(string name);
    }

    public class NotificationsService : INotificationsService
    {
        public List<NotificationPipeline> Pipelines { get; } = new List<NotificationPipeline>();

        public INotificationPipeline OpenPipeline(string name)
        {
            var pipeline = new NotificationPipeline(name);
            Pipelines.Add(pipeline);
            return pipeline;
        }
    }

    public class NotificationPipeline : INotificationPipeline
    {
        public NotificationPipeline(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<string> Messages { get; } = new List<string>();

        public void Notify(string message) => Messages.Add(message);
    }
}
