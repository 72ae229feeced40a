/*
 * Hosts remoting types over TCP through one static server channel. Register publishes type T under
 * objectUri, Start listens on a port and Stop unregisters the channel, all under one lock.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Syrenor.Remoting {
    internal static class TcpServer {
        private static object s_Lock = new object();
        private static IChannel s_IChannel = null;

        public static void Register<T>(string objectUri, bool singletonMode) where T : MarshalByRefObject, new() {
            lock (s_Lock) {
                // 将类T发布为以objectUri访问的服务
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(T), objectUri, singletonMode ? WellKnownObjectMode.Singleton : WellKnownObjectMode.SingleCall);
            }
        }

        /// <summary>
        /// Without a mode, the type is registered as a singleton.
        /// </summary>
        public static void Register<T>(string objectUri) where T : MarshalByRefObject, new() => Register<T>(objectUri, true);

        public static void Start(int port, bool enableSecurity) {
            lock (s_Lock) {
                if (s_IChannel != null) {
                    throw new Exception("Tcp server is already started, please stop it first.");
                }
                IChannel channel = ChannelServices.GetChannel("tcp");
                if (channel != null) {
                    // A client's channel on port 0 holds the name; the server's channel, which sends as well, takes its place.
                    ChannelServices.UnregisterChannel(channel);
                }
                // TcpChannel(port) listens on that port with default settings and the default name
                // "tcp".
                s_IChannel = new TcpChannel(port);
                // 注册Tcp channel
                ChannelServices.RegisterChannel(s_IChannel, enableSecurity);
            }
        }

        public static void Stop() {
            lock (s_Lock) {
                if (s_IChannel == null) {
                    throw new Exception("Tcp channel is null.");
                }
                ChannelServices.UnregisterChannel(s_IChannel);
                s_IChannel = null;
            }
        }
    }
}
