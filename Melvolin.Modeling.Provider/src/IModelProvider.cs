/*
 * Declares one call that yields an IModel from any number of package strings.
 */
using Melvolin.Modeling.Provider.Classes;

namespace Melvolin.Modeling.Provider
{
    public interface IModelProvider
    {
        IModel Model(params string[] packages);
    }
}
