/*
 * Checks that the id updater restores ids removed from a copy of the test package and leaves a
 * complete file untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melvolin.Modeling.Provider.Providers.Xmi;
using Melvolin.ModelIdUpdater;
using Xunit;

namespace Melvolin.Tests
{
    public class ModelIdUpdaterTests
    {
        internal static string PackageWithoutIds()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // Each Replace must match the Package.xml text exactly, whitespace included; otherwise
            // it changes nothing and the counts below fail.
            File.WriteAllText(path, File.ReadAllText(XmiModelProviderTests.DataFile("Package.xml"))
                .Replace("<UML:TaggedValue tag=\"alias\" value=\"12\"/>", "")
                .Replace("<UML:TaggedValue tag=\"style\" value=\"102\"/>", "<UML:TaggedValue tag=\"style\" value=\"\"/>")
                .Replace("Union=0;alias=32;", "Union=0")
                .Replace("<UML:ModelElement.taggedValue>\n                <UML:TaggedValue tag=\"styleex\" value=\"alias=40;\"/>\n              </UML:ModelElement.taggedValue>", ""));
            return path;
        }

        [Fact]
        public void GivesIdsToElementsThatLackThem()
        {
            var path = PackageWithoutIds();
            var messages = new List<LogEventArgs>();
            var updater = new Updater();
            updater.LogMessageHandler += (sender, e) => messages.Add(e);

            updater.UpdateIds(path);

            // Four ids are restored: the class gets 12 after 10 and 11, the attribute 102 after
            // 101, the end role 32 after the start role's 31, and the generalization 1 because no
            // other generalization has an id.
            Assert.Equal(4, messages.Count);
            Assert.All(messages, m => Assert.Equal("Sales", m.Package));
            Assert.Contains(messages, m => m.Message.Contains("OrderItem") && m.Message.Contains("12"));

            // Reading the edited file back through the provider shows the written ids land where
            // the provider looks for them.
            var model = new XmiModelProvider(XDocument.Load(XmiModelProviderTests.DataFile("Model.xml")), XDocument.Load(path)).Model();
            var classes = model.Packages.SelectMany(p => p.Classes).ToDictionary(c => c.Name);
            Assert.Equal(12, classes["OrderItem"].LocalId);
            Assert.Equal(102, classes["OrderItem"].Attributes.Single().LocalId);
            Assert.Equal(1, classes["Order"].Generalization.LocalId);
            Assert.Equal(32, model.Associations.Single().EndRole.LocalId);

            // A second run finds every id in place and logs nothing.
            messages.Clear();
            updater.UpdateIds(path);
            Assert.Empty(messages);
        }

        [Fact]
        public void MissingFileIsAnError()
        {
            Assert.Throws<FileNotFoundException>(() => new Updater().UpdateIds(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml")));
        }
    }
}
