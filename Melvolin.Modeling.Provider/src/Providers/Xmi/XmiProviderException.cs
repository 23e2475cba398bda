/*
 * Signals model input the XMI provider rejects, such as duplicate class names.
 */
using System;

namespace Melvolin.Modeling.Provider.Providers.Xmi
{
    public sealed class XmiProviderException : Exception
    {
        public XmiProviderException(string message) : base(message)
        {
        }
    }
}
