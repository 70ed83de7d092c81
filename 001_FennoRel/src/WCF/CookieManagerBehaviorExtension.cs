/*
 * Lets WCF configuration attach a CookieManagerEndpointBehavior to an endpoint: it reports that
 * type and creates a new instance whenever configuration asks for one.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace FennoRel.WCF {
    public class CookieManagerBehaviorExtension : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(CookieManagerEndpointBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new CookieManagerEndpointBehavior();
        }
    }

}
