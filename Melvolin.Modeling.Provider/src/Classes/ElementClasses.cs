/*
 * Plain mutable data classes implement the model interfaces as one object graph. A model holds
 * packages and associations, packages hold classes and child packages, classes hold attributes,
 * operations and roles, operations hold parameters, and each association joins a start role and an
 * end role that each point to a class. Most elements also point back to their owner (Model,
 * Parent, Package, Class, Operation, Association), and nothing here keeps those back-references in
 * step with the owning collections, so whoever builds the graph must set both sides. No
 * constructor fills the collection properties, so they stay null until assigned.
 */
using System.Collections.Generic;

namespace Melvolin.Modeling.Provider.Classes
{
    #region DefaultIdentified

    /// <summary>
    /// The only class here with a constructor; the id passed in can still be replaced later through
    /// the public setter.
    /// </summary>
    internal sealed class Identified : IIdentified
    {
        public Identified(long localId) => LocalId = localId;

        /// <summary>
        /// internal id used by the local framework.
        /// </summary>
        public long LocalId { get; set; }
    }

    #endregion
    #region ModelElement

    internal class ModelElement : IModel
    {
        public string Name { get; set; }

        /// <summary>
        /// top level container
        /// </summary>
        public ICollection<IPackage> Packages { get; set; }

        public ICollection<IAssociation> Associations { get; set; }
    }

    #endregion
    #region VersionableElement

    /// <summary>
    /// Base for every element class below except Identified, ModelElement, Stereotype and
    /// TagValuePair, giving each one both a string GlobalId and a numeric LocalId.
    /// </summary>
    internal abstract class Versionable : IVersionable
    {
        public string Author { get; set; }

        public string Documentation { get; set; }

        public string GlobalId { get; set; }

        public long LocalId { get; set; }

        public string Version { get; set; }
    }

    #endregion
    #region ExtendableElement

    /// <summary>
    /// Roles derive from Versionable directly, so they carry no stereotypes or tag values.
    /// </summary>
    internal abstract class Extendable : Versionable, IExtendable
    {
        public ICollection<IStereotype> Stereotypes { get; set; }

        public ICollection<ITagValuePair> TagValues { get; set; }
    }

    #endregion
    #region PackageElement

    internal class PackageElement : Extendable, IPackage
    {
        public string Name { get; set; }

        public ICollection<IClass> Classes { get; set; }

        public IModel Model { get; set; }

        /// <summary>
        /// Parent is null for a package with no parent, and assigning it does not add this package
        /// to that parent's Children.
        /// </summary>
        public IPackage Parent { get; set; }

        public ICollection<IPackage> Children { get; set; }
    }

    #endregion

    #region ClassElement

    internal class ClassElement : Extendable, IClass
    {
        public string Name { get; set; }

        public ICollection<IOperation> Operations { get; set; }

        public ICollection<IAttribute> Attributes { get; set; }

        public ICollection<IClass> SubClasses { get; set; }

        public IClass SuperClass { get; set; }

        public ICollection<IRole> Roles { get; set; }

        public IPackage Package { get; set; }

        /// <summary>
        /// Typed as IIdentified, so it exposes only a LocalId and is set independently of the
        /// SuperClass object reference.
        /// </summary>
        public IIdentified Generalization { get; set; }
    }

    #endregion

    #region AttributeElement

    internal class AttributeElement : Extendable, IAttribute
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string DefaultValue { get; set; }

        public IClass Class { get; set; }
    }

    #endregion

    #region OperationElement

    internal class OperationElement : Extendable, IOperation
    {
        public string Name { get; set; }

        public ICollection<IParameter> Parameters { get; set; }

        public IClass Class { get; set; }
    }

    #endregion

    #region ParameterElement

    internal class ParameterElement : Extendable, IParameter
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Direction { get; set; }

        public IOperation Operation { get; set; }
    }

    #endregion

    #region AssociationElement

    internal class AssociationElement : Extendable, IAssociation
    {
        public IStartRole StartRole { get; set; }

        public IEndRole EndRole { get; set; }

        public string Name { get; set; }

        public IModel Model { get; set; }

        public IClass AssociationClass { get; set; }
    }

    #endregion

    #region RoleElement

    internal abstract class Role : Versionable, IRole
    {
        public string Name { get; set; }

        public string Multiplicity { get; set; }

        public bool IsNavigable { get; set; }

        public IClass Class { get; set; }

        public IAssociation Association { get; set; }
    }

    /// <summary>
    /// Adds no members; the class exists so an association can type its two ends as IStartRole and
    /// IEndRole.
    /// </summary>
    internal class StartRoleElement : Role, IStartRole
    {
    }

    internal class EndRoleElement : Role, IEndRole
    {
    }

    #endregion

    #region DefaultStereoType

    internal class Stereotype : IStereotype
    {
        public string Name { get; set; }
    }

    #endregion
    #region DefaultTagValuePair

    internal class TagValuePair : ITagValuePair
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    #endregion
}
