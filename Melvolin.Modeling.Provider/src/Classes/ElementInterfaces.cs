/*
 * Describes, as interfaces, the model a provider builds from model files: a model owns packages
 * and associations, packages own classes and child packages, and classes own attributes,
 * operations and roles, each with a back reference to its owner. IIdentified, IVersionable and
 * IExtendable stack an id, version data, and then stereotypes with tag values onto these. Roles
 * stop at IVersionable, and stereotypes and tag pairs carry no id.
 */
using System.Collections.Generic;

namespace Melvolin.Modeling.Provider.Classes
{
    #region IIdentified

    public interface IIdentified
    {
        /// <summary>
        /// internal id used by the local framework.
        /// </summary>
        long LocalId { get; set; }
    }

    #endregion
    #region IModel

    public interface IModel
    {
        string Name { get; }

        /// <summary>
        /// top level container
        /// </summary>
        ICollection<IPackage> Packages { get; }

        ICollection<IAssociation> Associations { get; }
    }

    #endregion
    #region IVersionable

    public interface IVersionable : IIdentified
    {
        string Author { get; set; }

        string Documentation { get; set; }

        string GlobalId { get; set; }

        string Version { get; set; }
    }

    #endregion
    #region IExtendable

    public interface IExtendable : IVersionable
    {
        ICollection<IStereotype> Stereotypes { get; set; }

        ICollection<ITagValuePair> TagValues { get; set; }
    }

    #endregion
    #region IPackage

    public interface IPackage : IExtendable
    {
        string Name { get; }

        ICollection<IClass> Classes { get; }

        IModel Model { get; }

        IPackage Parent { get; }

        ICollection<IPackage> Children { get; }
    }

    #endregion

    #region IClass

    public interface IClass : IExtendable
    {
        string Name { get; }

        ICollection<IOperation> Operations { get; }

        ICollection<IAttribute> Attributes { get; }

        ICollection<IClass> SubClasses { get; }

        /// <summary>
        /// SuperClass and SubClasses point at each other; the tests check that the parent lists the
        /// child.
        /// </summary>
        IClass SuperClass { get; set; }

        ICollection<IRole> Roles { get; }

        IPackage Package { get; }

        /// <summary>
        /// Only the id of the generalization link is exposed, such as Order's 40 in the tests.
        /// </summary>
        IIdentified Generalization { get; set; }
    }

    #endregion

    #region IAttribute

    public interface IAttribute : IExtendable
    {
        string Name { get; }

        string Type { get; }

        /// <summary>
        /// Null when the attribute has no default.
        /// </summary>
        string DefaultValue { get; }

        IClass Class { get; }
    }

    #endregion

    #region IOperation

    public interface IOperation : IExtendable
    {
        string Name { get; }

        ICollection<IParameter> Parameters { get; }

        IClass Class { get; }
    }

    #endregion

    #region IParameter

    public interface IParameter : IExtendable
    {
        string Name { get; }

        string Type { get; }

        /// <summary>
        /// Direction is kept as text, for example "in".
        /// </summary>
        string Direction { get; }

        IOperation Operation { get; }
    }

    #endregion

    #region IAssociation

    public interface IAssociation : IExtendable
    {
        IStartRole StartRole { get; set; }

        IEndRole EndRole { get; set; }

        string Name { get; set; }

        IModel Model { get; set; }

        IClass AssociationClass { get; set; }
    }

    #endregion

    #region IRole

    public interface IRole : IVersionable
    {
        string Name { get; }

        /// <summary>
        /// Multiplicity is kept as text such as "1" or "0..*".
        /// </summary>
        string Multiplicity { get; }

        bool IsNavigable { get; }

        IClass Class { get; }

        IAssociation Association { get; }
    }

    /// <summary>
    /// The start and end roles add no members; the type alone tells which end of the association a
    /// role is.
    /// </summary>
    public interface IStartRole : IRole
    {
    }

    public interface IEndRole : IRole
    {
    }

    #endregion

    #region IStereotype

    public interface IStereotype
    {
        string Name { get; }
    }

    #endregion
    #region ITagValuePair

    public interface ITagValuePair
    {
        /// <summary>
        /// A tagged name and value, such as Table and T_ORDER.
        /// </summary>
        string Name { get; }

        string Value { get; }
    }

    #endregion
}
