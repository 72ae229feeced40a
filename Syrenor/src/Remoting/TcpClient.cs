/*
 * Builds a client-side proxy of type T for an object published over .NET Remoting on TCP, which
 * Local returns.
 */
using System;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Syrenor.Remoting {
    internal class TcpClient<T> where T : class {

        private T m_Local = null;

        public TcpClient(string ip, int port, string objectUri, bool enableSecurity) {
            IChannel channel = ChannelServices.GetChannel("tcp");
            if (channel == null) {
                // The parameterless TcpChannel only sends; it is registered only when no channel
                // named "tcp" exists, so any existing one, such as a TcpClientPro or server
                // channel, is reused with its own settings.
                channel = new TcpChannel();
                ChannelServices.RegisterChannel(channel, enableSecurity);
            }
            m_Local = (T)Activator.GetObject(typeof(T), string.Format("tcp://{0}:{1}/{2}", ip, port, objectUri));
        }
        public TcpClient(string endPoint, string objectUri, bool enableSecurity) {
            IChannel channel = ChannelServices.GetChannel("tcp");
            if (channel == null) {
                channel = new TcpChannel();
                ChannelServices.RegisterChannel(channel, enableSecurity);
            }
            m_Local = (T)Activator.GetObject(typeof(T), string.Format("tcp://{0}/{1}", endPoint, objectUri));
        }

        /// <summary>
        /// IPEndPoint.ToString gives address:port, matching the endPoint form.
        /// </summary>
        public TcpClient(IPEndPoint endPoint, string objectUri, bool enableSecurity) : this(endPoint.ToString(), objectUri, enableSecurity) {

        }

        /// <summary>
        ///  获取内部服务对象代理实例（客户端模式）
        /// </summary>
        public T Local {
            get { return m_Local; }
        }
    }
}
