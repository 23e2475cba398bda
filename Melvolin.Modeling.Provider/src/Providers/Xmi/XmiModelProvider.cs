/*
 * Builds an in-memory UML model from one main XMI document plus any number of package documents.
 * The constructor runs fixed passes that all write into the shared _model: packages and their
 * classes (with attributes and operations) first, then associations with their roles, then
 * generalization links, then tagged values found directly under XMI.content. The order matters
 * because associations, roles and generalizations look up classes built earlier by their GlobalId,
 * which is normalized with FormatGuid. Numeric local ids come from tag values, often from an
 * "alias=<digits>;" entry inside a style string. Model returns the finished graph.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Melvolin.Modeling.Provider.Classes;

namespace Melvolin.Modeling.Provider.Providers.Xmi
{
    /// <summary>
    /// All work happens in the constructor, so an instance is fully built, or construction has
    /// thrown, before Model is called.
    /// </summary>
    public sealed class XmiModelProvider: IModelProvider
    {
        #region Uml constants
        /// <summary>
        /// XML namespace of every UML element this provider reads. Element names such as "Package"
        /// or "Class" only match when combined with it.
        /// </summary>
        private static readonly XNamespace _umlNs = "omg.org/UML1.3";
        #endregion
        #region Alias Handling
        /// <summary>
        /// Pulls the digits out of a style string. For "a=1;alias=42;b=2;", the group "alias" is
        /// "42". The trailing semicolon is required, so "alias=42" at the very end of a string does
        /// not match.
        /// </summary>
        private static readonly Regex _alias = new Regex("alias=(?<alias>\\d+);", RegexOptions.Compiled | RegexOptions.Singleline);
        #endregion
        #region Fields
        /// <summary>
        /// The one model graph that every Resolve method reads and appends to. Its Packages list is
        /// flat and holds nested packages too, which is why class lookups use SelectMany over all
        /// of it.
        /// </summary>
        private readonly ModelElement _model;
        #endregion
        #region Constructors
        /// <summary>
        /// Each document must have a root with an XMI.content child holding a UML Model element. A
        /// missing element there causes a NullReferenceException rather than being skipped.
        /// </summary>
        public XmiModelProvider(XDocument modelDocument, params XDocument[] packageDocuments)
        {
            var modelElement = modelDocument.Root.Element("XMI.content").Element(_umlNs + "Model");

            _model = new ModelElement
                     {
                         Name = modelElement.Attribute("name").Value,
                         Associations = new List<IAssociation>(),
                         Packages = new List<IPackage>()
                     };

            // Without an owned-element list in the main document, the model keeps only its name.
            // In that case the package documents are not read at all.
            var mainModelElements = modelElement.Element(_umlNs + "Namespace.ownedElement");

            if(mainModelElements == null)
                return;

            // Pass 1 builds packages and classes from the main document and then from each package
            // document. Every class must exist before any association or generalization pass looks
            // it up.
            ResolveMainModelElements(mainModelElements);

            foreach(var packageModelElements in from pd in packageDocuments
                                                select pd.Root.Element("XMI.content").Element(_umlNs + "Model").Element(_umlNs + "Namespace.ownedElement") into ae
                                                where ae != null
                                                select ae)
            {
                ResolveMainModelElements(packageModelElements);
            }

            // Pass 2 resolves associations and then generalizations, recursively through nested
            // packages, in the main document and then in each package document.
            ResolveModelElements(mainModelElements);

            foreach (var packageModelElements in from pd in packageDocuments
                                                 select pd.Root.Element("XMI.content").Element(_umlNs + "Model").Element(_umlNs + "Namespace.ownedElement") into ae
                                                 where ae != null
                                                 select ae)
            {
                ResolveModelElements(packageModelElements);

            }

            // Links generalizations that sit directly in top-level packages of the package
            // documents. Pass 2 has usually linked them already. Single throws if either class is
            // missing or its id appears twice, and a subclass that already has a super class is
            // left unchanged, so the first link wins.
            foreach (var generalization in from pd in packageDocuments
                                           select pd.Root.Element("XMI.content").Element(_umlNs + "Model").Element(_umlNs + "Namespace.ownedElement") into ae
                                           where ae != null
                                           from pe in ae.Elements(_umlNs + "Package")
                                           from generalization in pe.Element(_umlNs + "Namespace.ownedElement").Elements(_umlNs + "Generalization")
                                           select generalization)
            {
                var superTypeId = FormatGuid(generalization.Attribute("supertype").Value);
                var subTypeId = FormatGuid(generalization.Attribute("subtype").Value);

                var superClass = _model.Packages.SelectMany(p => p.Classes).Single(c => c.GlobalId == superTypeId);

                var subClass = _model.Packages.SelectMany(p => p.Classes).Single(c => c.GlobalId == subTypeId);

                if(subClass.SuperClass != null)
                    continue;

                subClass.SuperClass = superClass;
                superClass.SubClasses.Add(subClass);
            }

            // Associations directly inside top-level packages of the package documents. Plain ones
            // are added if new and get roles. Ones that carry an associationclass tag must already
            // exist from pass 2 with that class attached; their fields are rewritten from this
            // element, and ResolveRoles only fills roles if none are set yet.
            foreach (var association in from pd in packageDocuments
                                        select pd.Root.Element("XMI.content").Element(_umlNs + "Model").Element(_umlNs + "Namespace.ownedElement") into ae
                                        where ae != null
                                        from packageElement in ae.Elements(_umlNs + "Package")
                                        from association in packageElement.Element(_umlNs + "Namespace.ownedElement").Elements(_umlNs + "Association")
                                        select association)
            {
                if (GetDescriptor(association, "associationclass") == null)
                {
                    var id = association.Attribute("xmi.id").Value;

                    ResolveAssociation(association);
                    // Association GlobalIds are the raw xmi.id strings, unlike class ids, which
                    // are normalized.
                    ResolveRoles(_model.Associations.Single(a => a.GlobalId == id), association);
                }
                else
                {
                    var id = FormatGuid(GetDescriptor(association, "associationclass"));
                    // Single throws unless exactly one association has its AssociationClass set to
                    // a class with this normalized id.
                    var assoc = _model.Associations.Single(a => a.AssociationClass != null && a.AssociationClass.GlobalId == id);

                    GetAssocElement(association, assoc);
                    ResolveRoles(assoc, association);
                }
            }

            // Tagged values placed directly under XMI.content in the package documents, attached
            // to every class whose GlobalId equals the modelElement attribute exactly as written.
            // No match simply adds nothing.
            foreach (var taggedvalue in from pd in packageDocuments
                                        from taggedvalue in pd.Root.Element("XMI.content").Elements(_umlNs + "TaggedValue")
                                        select taggedvalue)
            {
                var id = taggedvalue.Attribute("modelElement").Value;
                var packageClasses = _model.Packages.SelectMany(p => p.Classes).Where(c => c.GlobalId == id);

                foreach (var packageClass in packageClasses)
                {
                    packageClass.TagValues.Add(new TagValuePair
                                               {
                                                   Value = taggedvalue.Attribute("value").Value,
                                                   Name = taggedvalue.Attribute("tag").Value
                                               });
                }
            }

            // A second tagged-value pass over all documents, main included, that compares against
            // the normalized id. Elements that do not resolve to a class are skipped, and a
            // duplicate class id makes SingleOrDefault throw.
            foreach (var taggedvalue in from pd in packageDocuments.Concat(new[] { modelDocument })
                                        let e = pd.Root.Element("XMI.content")
                                        from taggedvalue in e.Elements(_umlNs + "TaggedValue")
                                        select taggedvalue)
            {
                var classId = FormatGuid(taggedvalue.Attribute("modelElement").Value);
                var prodClass = _model.Packages.SelectMany(p => p.Classes).SingleOrDefault(c => c.GlobalId == classId);

                if (prodClass == null)
                    continue;

                prodClass.TagValues.Add(new TagValuePair
                {
                    Name = taggedvalue.Attribute("tag").Value,
                    Value = taggedvalue.Attribute("value").Value
                });
            }

        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Creates at most one start role and one end role from the association's connection ends,
        /// and registers each on its class. An association that already has either role is left as
        /// it is, so repeated calls for the same association do nothing.
        /// </summary>
        private void ResolveRoles(IAssociation association, XContainer associationElement)
        {
            if (association.StartRole != null || association.EndRole != null)
                return;

            var connection = associationElement.Element(_umlNs + "Association.connection");
            var roles = connection.Elements();

            // A role is skipped without notice if its class is not in the model, it has no
            // multiplicity, or its style string has no usable alias. bool.Parse throws if
            // isNavigable is missing or is not "true" or "false".
            foreach (var role in roles)
            {
                var classId = FormatGuid(role.Attribute("type").Value);
                var roleClass = _model.Packages.SelectMany(p => p.Classes).SingleOrDefault(c => c.GlobalId == classId);
                
                if (roleClass == null)
                    continue;

                var roleName = role.Attribute("name") == null ? "" : role.Attribute("name").Value;
                if (role.Attribute("multiplicity") == null) continue;
                var multiplicity = role.Attribute("multiplicity").Value;

                var isNavigable = bool.Parse(role.Attribute("isNavigable").Value);
                // Only the value "source" makes a start role. Any other value, including a missing
                // tag, makes an end role, so two non-source ends would leave the later one as
                // EndRole.
                var end = GetDescriptor(role, "ea_end");
                Role r;
                long localId;

                switch (end)
                {
                    case "source":
                        var sourcestyle = GetDescriptor(role, "sourcestyle");

                        // The local id must come from the "alias=<n>;" entry in sourcestyle. For
                        // sourcestyle "alias=7;", LocalId is 7 and GlobalId is "EA_7".
                        if(!(!string.IsNullOrEmpty(sourcestyle) && _alias.IsMatch(sourcestyle) && long.TryParse(_alias.Match(sourcestyle).Result("${alias}"), out localId)))
                            continue;

                        r = new StartRoleElement
                            {
                                Association = association,
                                Class = roleClass,
                                IsNavigable = isNavigable,
                                Multiplicity = multiplicity,
                                Name = roleName,
                                LocalId = localId,
                                GlobalId = "EA_" + localId.ToString()
                            };

                        association.StartRole = (StartRoleElement)r;
                        break;

                    default:
                        var deststyle = GetDescriptor(role, "deststyle");

                        if (!(!string.IsNullOrEmpty(deststyle) && _alias.IsMatch(deststyle) && long.TryParse(_alias.Match(deststyle).Result("${alias}"), out localId)))
                            continue;

                        r = new EndRoleElement
                            {
                                Association = association,
                                Class = roleClass,
                                IsNavigable = isNavigable,
                                Multiplicity = multiplicity,
                                Name = roleName,
                                LocalId = localId,
                                GlobalId = "EA_" + localId.ToString()
                            };

                        association.EndRole = (EndRoleElement)r;
                        break;
                }

                // The same Role instance is held by both the association and the class, so it can
                // be reached from either side.
                roleClass.Roles.Add(r);
            }
        }

        /// <summary>
        /// Depth-first: nested packages are handled before this level's generalizations. This works
        /// because every class already exists from pass 1.
        /// </summary>
        private void ResolvePackageGeneralizationElements(XContainer packageElements)
        {
            var descendants = packageElements.Elements().ToList();

            foreach (var packageElement in descendants.Where(e => e.Name == _umlNs + "Package"))
                ResolvePackageGeneralization(packageElement);

            foreach (var generalization in descendants.Where(e => e.Name == _umlNs + "Generalization"))
            {
                var superTypeId = FormatGuid(generalization.Attribute("supertype").Value);
                var subTypeId = FormatGuid(generalization.Attribute("subtype").Value);

                var superClass = _model.Packages.SelectMany(p => p.Classes).Single(c => c.GlobalId == superTypeId);

                var subClass = _model.Packages.SelectMany(p => p.Classes).Single(c => c.GlobalId == subTypeId);

                if(subClass.SuperClass != null)
                    continue;

                var data = GetDescriptor(generalization, "styleex");
                long localId;

                // The generalization gets its own identity only when styleex carries an alias.
                // Otherwise Generalization stays unset, while SuperClass and SubClasses are still
                // linked.
                if(!string.IsNullOrEmpty(data) && _alias.IsMatch(data) && long.TryParse(_alias.Match(data).Result("${alias}"), out localId))
                    subClass.Generalization = new Identified(localId);

                subClass.SuperClass = superClass;
                superClass.SubClasses.Add(subClass);
            }
        }

        private void ResolvePackageGeneralization(XContainer element)
        {
            var mainModelElements = element.Element(_umlNs + "Namespace.ownedElement");

            if(mainModelElements == null)
                return;

            ResolvePackageGeneralizationElements(mainModelElements);
        }

        /// <summary>
        /// Depth-first over nested packages, then this level's associations. Each one is added once
        /// by raw xmi.id, gets its roles, and is tied to its association class when it has an
        /// associationclass tag.
        /// </summary>
        private void ResolvePackageAssociationElements(XContainer packageElements)
        {
            var descendants = packageElements.Elements().ToList();

            foreach (var packageElement in descendants.Where(e => e.Name == _umlNs + "Package"))
                ResolvePackageAssoc(packageElement);

            foreach (var association in descendants.Where(e => e.Name == _umlNs + "Association"))
            {
                var id = association.Attribute("xmi.id").Value;

                ResolveAssociation(association);

                var assoc = _model.Associations.Single(a => a.GlobalId == id);
                ResolveRoles(assoc, association);

                if(GetDescriptor(association, "associationclass") != null)
                {
                    id = FormatGuid(GetDescriptor(association, "associationclass"));

                    // Single throws if the association class was not built in pass 1, for example
                    // because it had no numeric alias.
                    var associationClass = _model.Packages.SelectMany(p => p.Classes).Single(c => c.GlobalId == id);

                    assoc.AssociationClass = associationClass;
                }
            }
        }

        private void ResolvePackageAssoc(XContainer element)
        {
            var mainModelElements = element.Element(_umlNs + "Namespace.ownedElement");

            if (mainModelElements == null)
                return;

            ResolvePackageAssociationElements(mainModelElements);           
        }

        /// <summary>
        /// Only top-level packages are read here. They get a null parent and become roots of the
        /// package tree.
        /// </summary>
        private void ResolveMainModelElements(XContainer modelElements)
        {
            foreach (var element in modelElements.Elements().Where(e => e.Name == _umlNs + "Package"))
                ResolvePackage(element, null);
        }

        /// <summary>
        /// Packages are resolved before classes at each level. Both go into the same parent, which
        /// ResolvePackage may have reused by name.
        /// </summary>
        private void ResolvePackageElements(XContainer packageElements, IPackage parent)
        {
            var descendants = packageElements.Elements().ToList();

            foreach(var packageElement in descendants.Where(e => e.Name == _umlNs + "Package"))
                ResolvePackage(packageElement, parent);

            foreach (var classElement in descendants.Where(e => e.Name == _umlNs + "Class"))
                ResolveClass(classElement, parent);
        }

        /// <summary>
        /// All associations of the given top-level packages are resolved before any of their
        /// generalizations.
        /// </summary>
        private void ResolveModelElements(XContainer modelElements)
        {
            foreach (var element in modelElements.Elements().Where(e => e.Name == _umlNs + "Package"))
                ResolvePackageAssoc(element);

            foreach (var element in modelElements.Elements().Where(e => e.Name == _umlNs + "Package"))
                ResolvePackageGeneralization(element);
        }

        /// <summary>
        /// Builds a candidate from the element and keeps it only if no association with the same
        /// raw xmi.id exists yet, so the first occurrence across documents wins.
        /// </summary>
        private void ResolveAssociation(XElement associationElement)
        {
            var association = new AssociationElement();

            GetAssocElement(associationElement, association);

            if (_model.Associations.Any(a => a.GlobalId == association.GlobalId))
                return;

            _model.Associations.Add(association);
        }

        /// <summary>
        /// Fills an existing or new association from the element. It also overwrites fields of an
        /// association first built elsewhere, as the association-class path in the constructor
        /// does.
        /// </summary>
        private void GetAssocElement(XElement associationElement, IAssociation association)
        {
            var id = associationElement.Attribute("xmi.id").Value;
            var data = GetDescriptor(associationElement, "styleex");
            long localId;

            // The alias in styleex is preferred. Without it, the negated ea_localid is used, so
            // "17" becomes -17. long.Parse throws if that tag is missing or not numeric.
            if (!(!string.IsNullOrEmpty(data) && _alias.IsMatch(data) && long.TryParse(_alias.Match(data).Result("${alias}"), out localId)))
                localId = -long.Parse(GetDescriptor(associationElement, "ea_localid"));

            association.Author = GetDescriptor(associationElement, "author");
            association.Documentation = GetDescriptor(associationElement, "documentation");
            association.GlobalId = id;
            association.LocalId = localId;
            association.Name = associationElement.Attribute("name") != null ? associationElement.Attribute("name").Value : "";
            association.Model = _model;
            association.Stereotypes = GetStereoTypes(associationElement);
            association.TagValues = GetTagValues(associationElement);
            association.Version = GetDescriptor(associationElement, "version");
        }

        /// <summary>
        /// Packages are keyed by name across the whole model, at any depth and in any document. A
        /// second element with a known name reuses the first package, including its parent, and
        /// only adds its own children and classes to it.
        /// </summary>
        private void ResolvePackage(XElement element, IPackage parent)
        {
            var name = element.Attribute("name").Value;
            var package = _model.Packages.SingleOrDefault(p => p.Name == name);
            if (package == null)
            {
                var id = element.Attribute("xmi.id").Value;
                var data = GetDescriptor(element, "alias");

                long localId;

                // Without a numeric alias, the local id is derived from the name's hash code.
                // Math.Abs throws OverflowException if that hash is int.MinValue.
                if(string.IsNullOrEmpty(data) || !long.TryParse(data, out localId))
                    localId = Math.Abs(name.GetHashCode());

                package = new PackageElement
                          {
                              Author = GetDescriptor(element, "author"),
                              Documentation = GetDescriptor(element, "documentation"),
                              GlobalId = id,
                              Children = new List<IPackage>(),
                              Classes = new List<IClass>(),
                              LocalId = localId,
                              Model = _model,
                              Name = name,
                              Parent = parent,
                              Stereotypes = GetStereoTypes(element),
                              TagValues = GetTagValues(element),
                              Version = GetDescriptor(element, "version")
                          };

                _model.Packages.Add(package);

                // Only a newly created package is linked under its parent, so a reused package
                // never gains a second parent.
                if (parent != null)
                    parent.Children.Add(package);
            }

            var descendants = element.Element(_umlNs + "Namespace.ownedElement");

            if (descendants == null)
                return;

            ResolvePackageElements(descendants, package);
        }
        #endregion
        #region IModelProvider Implementation
        /// <summary>
        /// Returns the model built in the constructor.
        /// </summary>
        public IModel Model(params string[] packages)
        {
            return _model;
        }
        #endregion
        #region helper functions
        /// <summary>
        /// Drops the first five characters and turns underscores into hyphens before parsing. For
        /// "abcd_3f2504e0_4f89_11d3_9a0c_0305e82c3301", Guid.Parse gets
        /// "3f2504e0-4f89-11d3-9a0c-0305e82c3301". It throws on a string shorter than five
        /// characters or one that is not a GUID.
        /// </summary>
        private static string FormatGuid(string guid)
        {
            return FormatGuid(System.Guid.Parse(guid.Substring(5).Replace('_', '-')));
        }

        private static string FormatGuid(Guid guid)
        {
            var candidate = guid.ToString("D");
            // In the hyphenated 36-character form, the first two groups are upper-cased, the third
            // group is lower-cased, and the rest is upper-cased. So
            // "3f2504e0-4f89-11d3-9a0c-0305e82c3301" becomes
            // "3F2504E0-4F89-11d3-9A0C-0305E82C3301", the form every class lookup compares
            // against.
            return candidate.Substring(0, 14).ToUpperInvariant() + candidate.Substring(14, 4).ToLowerInvariant() + candidate.Substring(18).ToUpperInvariant();
        }

        /// <summary>
        /// Only "XmlString" is renamed, to "Object". Any other value, including null, is returned
        /// unchanged; the ?? only keeps the switch off null.
        /// </summary>
        private static string MapType(string type)
        {
            switch (type ?? "")
            {
                case "XmlString":
                    return "Object";

                default:
                    return type;
            }
        }

        /// <summary>
        /// Unnamed classes are ignored. A class whose alias tag is missing or not numeric is also
        /// dropped, and later Single lookups on its id then throw.
        /// </summary>
        private static void ResolveClass(XElement element, IPackage parent)
        {
            if (element.Attribute("name") == null)
                return;

            var name = element.Attribute("name").Value;
            var xmiId = FormatGuid(element.Attribute("xmi.id").Value);

            // This name check runs before the alias check, and it looks only at classes already
            // added to this package.
            if (parent.Classes.Any(c => c.Name == name))
                throw new XmiProviderException(string.Format(CultureInfo.InvariantCulture, "Duplicate class by name {0}!", name));

            var data = GetDescriptor(element, "alias");
            long localId;

            if(string.IsNullOrEmpty(data) || !long.TryParse(data, out localId))
                return;

            var mClass = new ClassElement
                             {
                                 Attributes = new List<IAttribute>(),
                                 Author = GetDescriptor(element, "author"),
                                 Documentation = GetDescriptor(element, "documentation"),
                                 GlobalId = xmiId,
                                 LocalId = localId,
                                 Name = name,
                                 Operations = new List<IOperation>(),
                                 Package = parent,
                                 Roles = new List<IRole>(),
                                 Stereotypes = GetStereoTypes(element),
                                 SubClasses = new List<IClass>(),
                                 SuperClass = null,
                                 TagValues = GetTagValues(element),
                                 Version = GetDescriptor(element, "version")
                             };

            ResolveAttributes(element, mClass);
            ResolveOperations(element, mClass);

            parent.Classes.Add(mClass);
        }

        /// <summary>
        /// Attributes without a numeric style tag are skipped. Documentation comes from the
        /// "description" tag, and GlobalId is the raw ea_guid without FormatGuid.
        /// </summary>
        private static void ResolveAttributes(XContainer element, IClass parent)
        {
            var content = element.Element(_umlNs + "Classifier.feature");

            if (content == null)
                return;

            foreach (var attrib in content.Elements(_umlNs + "Attribute"))
            {
                // The chained Element calls expect each attribute to have an initialValue
                // Expression. Only the body attribute may be missing, which gives a null
                // DefaultValue.
                var data = attrib.Element(_umlNs + "Attribute.initialValue").Element(_umlNs + "Expression").Attribute("body");
                var style = GetDescriptor(attrib, "style");
                long localId;

                if(string.IsNullOrEmpty(style) || !long.TryParse(style, out localId))
                    continue;

                parent.Attributes.Add(new AttributeElement
                                          {
                                              Author = GetDescriptor(attrib, "author"),
                                              Class = parent,
                                              DefaultValue = data == null ? null : data.Value,
                                              Documentation = GetDescriptor(attrib, "description"),
                                              GlobalId = GetDescriptor(attrib, "ea_guid"),
                                              LocalId = localId,
                                              Name = attrib.Attribute("name").Value,
                                              Stereotypes = GetStereoTypes(attrib),
                                              TagValues = GetTagValues(attrib),
                                              Type = GetDescriptor(attrib, "type"),
                                              Version = GetDescriptor(attrib, "version")
                                          });
            }
        }

        /// <summary>
        /// Operations without a numeric style tag are skipped. Their GlobalId is ea_guid normalized
        /// through FormatGuid, and Guid.Parse throws if ea_guid is missing or malformed.
        /// </summary>
        private static void ResolveOperations(XContainer element, IClass parent)
        {
            var content = element.Element(_umlNs + "Classifier.feature");

            if (content == null)
                return;

            foreach (var operation in content.Elements(_umlNs + "Operation"))
            {
                var style = GetDescriptor(operation, "style");
                long localId;

                if(string.IsNullOrEmpty(style) || !long.TryParse(style, out localId))
                    continue;

                var mOperation = new OperationElement
                                     {
                                         Author = GetDescriptor(operation, "author"),
                                         Class = parent,
                                         Documentation = GetDescriptor(operation, "documentation"),
                                         GlobalId = FormatGuid(Guid.Parse(GetDescriptor(operation, "ea_guid"))),
                                         LocalId = localId,
                                         Name = operation.Attribute("name").Value,
                                         Parameters = new List<IParameter>(),
                                         Stereotypes = GetStereoTypes(operation),
                                         TagValues = GetTagValues(operation),
                                         Version = GetDescriptor(operation, "version")
                                     };

                // The operation is attached before its parameters are read, and each parameter
                // points back to it.
                parent.Operations.Add(mOperation);

                // Every child of BehavioralFeature.parameter becomes a parameter, and this element
                // must exist. Parameters keep LocalId 0 and may have a null Name, and Type passes
                // through MapType.
                foreach (var parameter in operation.Element(_umlNs + "BehavioralFeature.parameter").Elements())
                {
                    mOperation.Parameters.Add(new ParameterElement
                                              {
                                                  Author = GetDescriptor(parameter, "author"),
                                                  Direction = parameter.Attribute("kind").Value,
                                                  Documentation = GetDescriptor(parameter, "documentation"),
                                                  GlobalId = GetDescriptor(parameter, "ea_guid"),
                                                  LocalId = 0,
                                                  Name = parameter.Attribute("name") == null ? null : parameter.Attribute("name").Value,
                                                  Operation = mOperation,
                                                  Stereotypes = GetStereoTypes(parameter),
                                                  TagValues = GetTagValues(parameter),
                                                  Type = MapType(GetDescriptor(parameter, "type")),
                                                  Version = GetDescriptor(parameter, "version")
                                              });
                }
            }
        }

        /// <summary>
        /// Returns a new list on every call. It needs a ModelElement.taggedValue child and keeps
        /// only entries that have an xmi.id or whose tag is one of the 15 names listed. Entries
        /// lacking a tag or value attribute make the filter or the projection throw.
        /// </summary>
        private static ICollection<ITagValuePair> GetTagValues(XContainer element)
        {
            return element.Element(_umlNs + "ModelElement.taggedValue")
                .Elements()
                .Where(e => e.Attribute("xmi.id") != null || e.Attribute("tag").Value == "alias" || e.Attribute("tag").Value == "type" || e.Attribute("tag").Value == "version" || e.Attribute("tag").Value == "style" || e.Attribute("tag").Value == "styleex" || e.Attribute("tag").Value == "deststyle" || e.Attribute("tag").Value == "sourcestyle" || e.Attribute("tag").Value == "ea_end" || e.Attribute("tag").Value == "ea_localid" || e.Attribute("tag").Value == "ea_guid" || e.Attribute("tag").Value == "stereotype"
                            || e.Attribute("tag").Value == "associationclass" || e.Attribute("tag").Value == "author"
                            || e.Attribute("tag").Value == "documentation" || e.Attribute("tag").Value == "description")
                .Select(e => new TagValuePair
                            {
                                Name = e.Attribute("tag").Value,
                                Value = e.Attribute("value").Value
                            })
                .Cast<ITagValuePair>()
                .ToList();
        }

        /// <summary>
        /// Each "stereotype" tag value becomes one Stereotype, in document order.
        /// </summary>
        private static ICollection<IStereotype> GetStereoTypes(XContainer element)
        {
            return GetTagValues(element)
                .Where(t => t.Name == "stereotype")
                .Select(t => new Stereotype
                             {
                                 Name = t.Value
                             })
                .Cast<IStereotype>()
                .ToList();
        }

        /// <summary>
        /// Returns the value of the first tag value with this name, or null if there is none. Each
        /// call re-reads the element's tag values, so callers that need the same descriptor twice
        /// read it twice.
        /// </summary>
        private static string GetDescriptor(XContainer element, string name)
        {
            return GetTagValues(element)
                .Where(t => t.Name == name)
                .Select(t => t.Value)
                .FirstOrDefault();
        }
        #endregion
    }
}
