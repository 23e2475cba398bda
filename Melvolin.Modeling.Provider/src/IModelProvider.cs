using Melvolin.Modeling.Provider.Classes;
using System.ComponentModel.Design;

namespace Melvolin.Modeling.Provider
{
    public interface IModelProvider
    {
        IModel Model(params string[] packages);
    }
}
