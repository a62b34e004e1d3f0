// Stand-in for the Maps data-exchange (gRPC) server and client: one in-process server per port, no network.
using System;
using System.Collections.Concurrent;

namespace Maps.Grpc.Common
{
    public enum ClientId
    {
        PerseusModelTem,
    }

    public interface IServerApiPoint
    {
        int ServerPort { get; }
    }

    public class ServerApiPointFactory
    {
        /// <summary>Gets or sets the configured port of the data-exchange server.</summary>
        public static int Port { get; set; } = 50051;

        public IServerApiPoint Create() => new ServerApiPoint(Port);

        private class ServerApiPoint : IServerApiPoint
        {
            public ServerApiPoint(int serverPort)
            {
                ServerPort = serverPort;
            }

            public int ServerPort { get; }
        }
    }

    /// <summary>The in-process data-exchange servers, by port.</summary>
    public static class DataExchangeServer
    {
        private static readonly ConcurrentDictionary<int, string> Servers = new ConcurrentDictionary<int, string>();

        public static void Start(int port, string version) => Servers[port] = version;

        public static void Stop(int port) => Servers.TryRemove(port, out _);

        public static string GetVersion(int port) => Servers.TryGetValue(port, out var version) ? version : null;
    }
}

namespace Maps.Grpc.Clients
{
    using Maps.Grpc.Common;

    public interface ISystemGrpcClient
    {
        string GetServerVersion();

        void TestConnection(Action<string> reportProgress);
    }

    public class SystemGrpcClient : ISystemGrpcClient
    {
        private readonly IServerApiPoint serverApiPoint;
        private readonly ClientId clientId;

        public SystemGrpcClient(IServerApiPoint serverApiPoint, ClientId clientId)
        {
            this.serverApiPoint = serverApiPoint;
            this.clientId = clientId;
        }

        /// <summary>Gets the server's version, or null when no server answers on the port.</summary>
        public string GetServerVersion() => DataExchangeServer.GetVersion(serverApiPoint.ServerPort);

        public void TestConnection(Action<string> reportProgress)
        {
            reportProgress($"{clientId} connecting to port {serverApiPoint.ServerPort}...");
            string version = GetServerVersion();
            reportProgress(version == null ? "Connection failed: the server does not answer." : $"Connection succeeded: server version {version}.");
        }
    }
}
