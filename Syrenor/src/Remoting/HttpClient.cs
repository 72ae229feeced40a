/*
 * Builds a client-side proxy of type T for an object published over .NET Remoting on HTTP. Each
 * constructor makes sure a channel named "http" is registered, with binary formatters and the
 * given timeout, then asks Activator.GetObject for a proxy at the URL made from its arguments,
 * which Local returns.
 */
using System;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Collections;
using System.Runtime.Serialization.Formatters;

namespace Syrenor.Remoting {
    internal class HttpClient<T> where T : class {

        private T m_Local = null;

        public HttpClient(string ip, int port, string objectUri, bool enableSecurity, int timeout = 10000) {
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
            IDictionary props = new Hashtable();
            // Port 0 lets the channel take any free port instead of a fixed one.
            props["port"] = 0;
            props["typeFilterLevel"] = TypeFilterLevel.Low;
            props["timeout"] = timeout;
            IChannel channel = ChannelServices.GetChannel("http");
            // A channel already registered under this name is reused as is, so the timeout and
            // security of whichever registered first stay in force.
            if (channel == null) {
                channel = new HttpChannel(props, clientProvider, serverProvider);
                ChannelServices.RegisterChannel(channel, enableSecurity);
            }
            // GetObject only builds the proxy; the server is first contacted when a member of
            // Local is called.
            m_Local = (T)Activator.GetObject(typeof(T), string.Format("http://{0}:{1}/{2}", ip, port, objectUri));
        }
        public HttpClient(string endPoint, string objectUri, bool enableSecurity, int timeout = 10000) {
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
            IDictionary props = new Hashtable();
            props["port"] = 0;
            props["typeFilterLevel"] = TypeFilterLevel.Low;
            props["timeout"] = timeout;
            IChannel channel = ChannelServices.GetChannel("http");
            if (channel == null) {
                channel = new HttpChannel(props, clientProvider, serverProvider);
                ChannelServices.RegisterChannel(channel, enableSecurity);
            }
            m_Local = (T)Activator.GetObject(typeof(T), string.Format("http://{0}/{1}", endPoint, objectUri));
        }

        /// <summary>
        /// IPEndPoint.ToString gives address:port, which fits the endPoint form, with the
        /// 10000-millisecond default timeout.
        /// </summary>
        public HttpClient(IPEndPoint endPoint, string objectUri, bool enableSecurity) : this(endPoint.ToString(), objectUri, enableSecurity, 10000) {
        }

        /// <summary>
        ///  获取内部服务对象代理实例（客户端模式）
        /// </summary>
        public T Local {
            get { return m_Local; }
        }
    }
}
