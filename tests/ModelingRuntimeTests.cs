/*
 * Runs the runtime generator over the test model and package files and checks the IMF document it
 * writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melvolin.Modeling.Runtime;
using Melvolin.Modeling.TextTemplating;
using Xunit;

namespace Melvolin.Tests
{
    public class ModelingRuntimeTests
    {
        [Fact]
        public void WritesImfOfTheModel()
        {
            var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".imf");
            var messages = new List<LogEventArgs>();
            var generator = new Generator();
            generator.LogMessageHandler += (sender, e) => messages.Add(e);

            generator.Run(output, new[] { XmiModelProviderTests.DataFile("Model.xml"), XmiModelProviderTests.DataFile("Package.xml") });

            // A successful run logs nothing.
            Assert.Empty(messages);
            // The root element carries the model name.
            var imf = XElement.Load(output);
            Assert.Equal("Shop", (string)imf.Attribute("Name"));
            var order = imf.Descendants("Class").Single(c => (string)c.Attribute("Name") == "Order");
            // A class carries its id and its superclass by name, and sits inside an element for
            // its package.
            Assert.Equal(("11", "Entity", "Sales"), ((string)order.Attribute("Id"), (string)order.Attribute("SuperClass"), (string)order.Parent.Attribute("Name")));
            Assert.Equal("101", (string)order.Element("Attribute").Attribute("Id"));
            Assert.Equal("currency", (string)order.Element("Operation").Element("Parameter").Attribute("Name"));
            // The association is a direct child of the root, with roles naming their classes and
            // multiplicities.
            var association = imf.Element("Association");
            Assert.Equal("30", (string)association.Attribute("Id"));
            Assert.Equal(("Order", "1"), ((string)association.Element("StartRole").Attribute("Class"), (string)association.Element("StartRole").Attribute("Multiplicity")));
            Assert.Equal(("OrderItem", "0..*"), ((string)association.Element("EndRole").Attribute("Class"), (string)association.Element("EndRole").Attribute("Multiplicity")));
        }

        [Fact]
        public void MissingInputIsRejected()
        {
            // A missing input file must be rejected with an ArgumentException.
            Assert.Throws<ArgumentException>(() => new Generator().Run(Path.Combine(Path.GetTempPath(), "never.imf"), new[] { XmiModelProviderTests.DataFile("Missing.xml") }));
        }
    }
}
