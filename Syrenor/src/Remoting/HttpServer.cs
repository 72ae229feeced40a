/*
 * Hosts remoting objects over HTTP through a single static server channel. Marshal publishes a new
 * instance of T under objectUri, Start registers the listening channel on a port and Stop
 * unregisters it; clients reach published objects while a started channel listens. One lock
 * serializes these calls, and s_IChannel records whether the server runs.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels.Http;

namespace Syrenor.Remoting {

    internal static class HttpServer {
        private static object s_Lock = new object();
        private static IChannel s_IChannel = null;

        public static void Marshal<T>(string objectUri) where T : MarshalByRefObject, new() {
            lock (s_Lock) {
                var obj = Activator.CreateInstance<T>();
                RemotingServices.Marshal(obj, objectUri, typeof(T));
            }
        }

        public static void Start(int port, bool enableSecurity) {
            lock (s_Lock) {
                // Start may run only once until Stop clears s_IChannel; a second call throws.
                if (s_IChannel != null) {
                    throw new Exception("Http server is already started, please stop it first.");
                }
                IChannel channel = ChannelServices.GetChannel("http");
                if (channel != null) {
                    // A client's channel on port 0 holds the name; the server's channel, which sends as well, takes its place.
                    ChannelServices.UnregisterChannel(channel);
                }
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
                IDictionary props = new Hashtable();
                props["port"] = port;
                // With no name given, the channel takes the default name "http", the one
                // HttpClient looks up and then reuses.
                s_IChannel = new HttpChannel(props, clientProvider, serverProvider);
                ChannelServices.RegisterChannel(s_IChannel, enableSecurity);
            }
        }

        public static void Stop() {
            lock (s_Lock) {
                if (s_IChannel == null) {
                    throw new Exception("Http channel is null.");
                }
                ChannelServices.UnregisterChannel(s_IChannel);
                // Clearing the field lets Start be called again.
                s_IChannel = null;
            }
        }
    }
}
