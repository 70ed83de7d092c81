/*
 * Carries a cookie across WCF client calls. The latest non-empty Set-Cookie header from any reply
 * is stored in one shared inspector instance, and each later request sends it as its Cookie
 * header. Every user of Instance shares the same stored cookie.
 */
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Dispatcher;


namespace FennoRel.WCF
{
    public class CookieManagerMessageInspector : IClientMessageInspector
    {
        private static CookieManagerMessageInspector instance;
        private string sharedCookie;

        // Singleton constructor
        private CookieManagerMessageInspector()
        {
        }

        /// <summary>
        /// Created on first access and reused after that, so every caller shares the one
        /// sharedCookie.
        /// </summary>
        public static CookieManagerMessageInspector Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CookieManagerMessageInspector();
                }
                return instance;
            }
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            HttpResponseMessageProperty property = reply.Properties[HttpResponseMessageProperty.Name] as HttpResponseMessageProperty;
            if (property != null)
            {
                // The whole Set-Cookie header text is kept as it is and replaces any earlier
                // cookie; replies without the header leave it unchanged.
                string setCookie = property.Headers[HttpResponseHeader.SetCookie];
                if (!string.IsNullOrEmpty(setCookie))
                {
                    sharedCookie = setCookie;
                }
            }
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Adds an HTTP request property when the message has none, so that the header below
            // has somewhere to go.
            if (!request.Properties.ContainsKey(HttpRequestMessageProperty.Name))
            {
                request.Properties.Add(HttpRequestMessageProperty.Name, new HttpRequestMessageProperty());
            }

            HttpRequestMessageProperty httpRequestMessage = (HttpRequestMessageProperty)request.Properties[HttpRequestMessageProperty.Name];
            httpRequestMessage.Headers.Add(HttpRequestHeader.Cookie, sharedCookie);
            // No correlation state is needed, so AfterReceiveReply receives null.
            return null;
        }
    }
}
