/*
 * Checks that the XMI model provider joins a model document and a package document into one model,
 * and that it rejects a package with a repeated class.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melvolin.Modeling.Provider.Providers.Xmi;
using Xunit;

namespace Melvolin.Tests
{
    public class XmiModelProviderTests
    {
        /// <summary>
        /// Test data is read from a Data folder beside the test assembly.
        /// </summary>
        internal static string DataFile(string name) => Path.Combine(System.AppContext.BaseDirectory, "Data", name);

        [Fact]
        public void ReadsModelAndPackageDocuments()
        {
            var model = new XmiModelProvider(XDocument.Load(DataFile("Model.xml")), XDocument.Load(DataFile("Package.xml"))).Model();

            Assert.Equal("Shop", model.Name);
            // Packages come in this order across both documents.
            Assert.Equal(new[] { "Core", "Sales" }, model.Packages.Select(p => p.Name));
            var classes = model.Packages.SelectMany(p => p.Classes).ToDictionary(c => c.Name);
            Assert.Equal(new long[] { 10, 11, 12 }, classes.Values.Select(c => c.LocalId).OrderBy(i => i));

            var order = classes["Order"];
            Assert.Equal("Sales", order.Package.Name);
            // The superclass is the same instance as the class read for Entity, and Entity lists
            // Order back among its subclasses.
            Assert.Same(classes["Entity"], order.SuperClass);
            Assert.Equal(40, order.Generalization.LocalId);
            Assert.Contains(order, classes["Entity"].SubClasses);
            Assert.Equal("entity", classes["Entity"].Stereotypes.Single().Name);

            var number = order.Attributes.Single();
            // The default value keeps its quotes as written in the file.
            Assert.Equal(("Number", "String", "\"N/A\"", 101L), (number.Name, number.Type, number.DefaultValue, number.LocalId));
            // A missing default value is null, not empty.
            Assert.Null(classes["OrderItem"].Attributes.Single().DefaultValue);
            var total = order.Operations.Single();
            Assert.Equal(200, total.LocalId);
            Assert.Equal(("currency", "String", "in"), total.Parameters.Select(p => (p.Name, p.Type, p.Direction)).Single());

            var association = model.Associations.Single();
            Assert.Equal(("OrderItems", 30L), (association.Name, association.LocalId));
            // Roles keep their name, multiplicity text, navigability and their own ids, and each
            // is also linked from its class.
            Assert.Equal(("order", "1", false, 31L), (association.StartRole.Name, association.StartRole.Multiplicity, association.StartRole.IsNavigable, association.StartRole.LocalId));
            Assert.Same(order, association.StartRole.Class);
            Assert.Equal(("items", "0..*", true, 32L), (association.EndRole.Name, association.EndRole.Multiplicity, association.EndRole.IsNavigable, association.EndRole.LocalId));
            Assert.Same(classes["OrderItem"], association.EndRole.Class);
            Assert.Same(association.StartRole, order.Roles.Single());
            Assert.Same(association.EndRole, classes["OrderItem"].Roles.Single());

            Assert.Contains(order.TagValues, t => t.Name == "Table" && t.Value == "T_ORDER");
            Assert.Contains(order.TagValues, t => t.Name == "Schema" && t.Value == "sales");
        }

        [Fact]
        public void DuplicateClassNameInPackageThrows()
        {
            var package = XDocument.Load(DataFile("Package.xml"));
            var umlClass = package.Descendants(XName.Get("Class", "omg.org/UML1.3")).First();
            // Copying the first class right after itself puts two classes with the same name into
            // one package.
            umlClass.AddAfterSelf(new XElement(umlClass));

            // The provider's constructor already throws, so Model() is never reached.
            var exception = Assert.Throws<XmiProviderException>(() => new XmiModelProvider(XDocument.Load(DataFile("Model.xml")), package));
            Assert.Contains("Order", exception.Message);
        }
    }
}
