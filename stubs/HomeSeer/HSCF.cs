// Stand-in for HomeSeer's HSCF assembly (the plug-in/host connection). A client connects only to
// a host that has opened the same endpoint in this process; otherwise Connect throws, as a
// refused connection would. Calls go straight to the host object.
using System;
using System.Collections.Generic;
using HSCF.Communication.Scs.Communication;
using HSCF.Communication.Scs.Communication.EndPoints.Tcp;
using HSCF.Communication.ScsServices.Service;

namespace HSCF.Communication.Scs.Communication
{
    /// <summary>
    /// Hosts that are open are kept in one process-wide table keyed by the endpoint's "ip:port"
    /// text, so a second Open on the same endpoint throws from Dictionary.Add; Connect looks the
    /// endpoint up and passes the client object to the host's clientConnected callback; Close marks
    /// the host closed and removes its entry, after which clients still holding it report
    /// Disconnected.
    /// </summary>
    public enum CommunicationStates { Disconnected, Connected }
}

namespace HSCF.Communication.Scs.Communication.EndPoints.Tcp
{
    public class ScsTcpEndPoint
    {
        public ScsTcpEndPoint(string ip, int port)
        {
            IpAddress = ip;
            TcpPort = port;
        }

        public string IpAddress { get; }
        public int TcpPort { get; }

        public override string ToString() { return IpAddress + ":" + TcpPort; }
    }
}

namespace HSCF.Communication.ScsServices.Client
{
    public interface IScsServiceClient<T>
    {
        void Connect();
        void Disconnect();
        T ServiceProxy { get; }
        CommunicationStates CommunicationState { get; }
    }

    public static class ScsServiceClientBuilder
    {
        public static IScsServiceClient<T> CreateClient<T>(ScsTcpEndPoint endpoint, object client)
        {
            return new ServiceClient<T>(endpoint, client);
        }

        private class ServiceClient<T> : IScsServiceClient<T>
        {
            private readonly ScsTcpEndPoint endpoint;
            private readonly object client;
            private ScsServiceHost host;

            public ServiceClient(ScsTcpEndPoint endpoint, object client)
            {
                this.endpoint = endpoint;
                this.client = client;
            }

            public void Connect()
            {
                ScsServiceHost found = ScsServiceHost.Find(endpoint);
                if (found == null)
                    throw new InvalidOperationException("No connection could be made to " + endpoint + ": nothing is listening there.");
                host = found;
                host.Accept(client);
            }

            /// <summary>
            /// Only the host reference is dropped here, and the host is never told, whereas a real
            /// SCS client closes its connection on Disconnect.
            /// </summary>
            public void Disconnect() { host = null; }

            public T ServiceProxy { get { return (T)host.Service; } }

            public CommunicationStates CommunicationState
            {
                get { return host != null && host.IsOpen ? CommunicationStates.Connected : CommunicationStates.Disconnected; }
            }
        }
    }
}

namespace HSCF.Communication.ScsServices.Service
{
    public class ScsService
    {
    }

    /// <summary>The host side of an endpoint: the service object clients reach, and who connected.</summary>
    public class ScsServiceHost
    {
        private static readonly Dictionary<string, ScsServiceHost> open = new Dictionary<string, ScsServiceHost>();
        private readonly string key;
        private readonly Action<object> clientConnected;

        private ScsServiceHost(string key, object service, Action<object> clientConnected)
        {
            this.key = key;
            Service = service;
            this.clientConnected = clientConnected;
        }

        public object Service { get; }
        public bool IsOpen { get; private set; } = true;

        public static ScsServiceHost Open(ScsTcpEndPoint endpoint, object service, Action<object> clientConnected)
        {
            ScsServiceHost host = new ScsServiceHost(endpoint.ToString(), service, clientConnected);
            lock (open)
                open.Add(host.key, host);
            return host;
        }

        public void Close()
        {
            IsOpen = false;
            lock (open)
                open.Remove(key);
        }

        internal static ScsServiceHost Find(ScsTcpEndPoint endpoint)
        {
            ScsServiceHost host;
            lock (open)
                return open.TryGetValue(endpoint.ToString(), out host) ? host : null;
        }

        internal void Accept(object client) { clientConnected(client); }
    }
}
