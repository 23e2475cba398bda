/*
 * Assigns numeric ids to UML elements of an XMI model file that lack them, then saves the file in
 * place. UpdateIds loads the document and calls Update once per element kind, naming the tagged
 * value that holds that kind's id. Update reads each element's current id through GetId, continues
 * from the highest one, and writes new ids through GetTaggedValue or AddTaggedValue. Each kind is
 * numbered on its own, and every id handed out raises LogMessageHandler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Melvolin.ModelIdUpdater
{
    public class Updater
    {
        #region Uml constants

        private static readonly XNamespace _umlNs = "omg.org/UML1.3";

        /// <summary>
        /// Takes the digits of an alias entry inside a style string, e.g. "Union=0;alias=32;" gives
        /// 32; the trailing semicolon is required, so "alias=32" alone does not match.
        /// </summary>
        private static readonly Regex _alias = new Regex("alias=(?<alias>\\d+);", RegexOptions.Compiled | RegexOptions.Singleline);

        #endregion
        #region Events

        public event EventHandler<LogEventArgs> LogMessageHandler;

        #endregion
        #region Methods

        /// <summary>
        /// Gives the next free local id to every element of the model file that has no numeric one where XmiModelProvider reads it.
        /// </summary>
        public void UpdateIds(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            if (!File.Exists(path))
                throw new FileNotFoundException(path);

            // Makes Windows code page encodings available, so a document whose XML declaration
            // names one can be loaded.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var document = XDocument.Load(path, LoadOptions.PreserveWhitespace);

            Update(document.Descendants(_umlNs + "Package"), e => "alias", false);
            Update(document.Descendants(_umlNs + "Class").Where(e => e.Attribute("name") != null), e => "alias", false);
            Update(document.Descendants(_umlNs + "Attribute"), e => "style", false);
            Update(document.Descendants(_umlNs + "Operation"), e => "style", false);
            Update(document.Descendants(_umlNs + "Association"), e => "styleex", true);
            Update(document.Descendants(_umlNs + "Generalization"), e => "styleex", true);
            // An end whose ea_end tagged value is "source" keeps its id in sourcestyle; any other
            // end, including one without ea_end, uses deststyle.
            Update(document.Descendants(_umlNs + "AssociationEnd"), e => GetTaggedValue(e, "ea_end")?.Attribute("value").Value == "source" ? "sourcestyle" : "deststyle", true);

            document.Save(path);
        }

        private void Update(IEnumerable<XElement> elements, Func<XElement, string> tagName, bool styleAlias)
        {
            // Ids are read and the list is materialized before any edit, so the highest id
            // reflects the file as loaded and the loop never enumerates descendants while elements
            // are added.
            var list = elements.Select(e => (Element: e, Tag: tagName(e))).Select(e => (e.Element, e.Tag, Id: GetId(e.Element, e.Tag, styleAlias))).ToList();
            // Max skips null ids and returns null when none is numeric or the list is empty,
            // giving 0 so numbering starts at 1; with 10 and 11 present, missing ids become 12, 13
            // and so on in document order.
            var lastId = list.Max(e => e.Id) ?? 0;

            foreach (var (element, tag, _) in list.Where(e => e.Id == null))
            {
                var id = (++lastId).ToString(CultureInfo.InvariantCulture);
                var taggedValue = GetTaggedValue(element, tag) ?? AddTaggedValue(element, tag);
                var value = taggedValue.Attribute("value").Value;

                // Plain ids replace the whole value; style ids are appended, with a semicolon
                // first when the value is non-empty and lacks one, so "Union=0" becomes
                // "Union=0;alias=32;" and "" becomes "alias=32;".
                taggedValue.SetAttributeValue("value", !styleAlias ? id : value + (value.Length == 0 || value.EndsWith(";") ? "" : ";") + "alias=" + id + ";");

                // The element is named by its name attribute, else its xmi.id; Ancestors starts at
                // the parent, so Package is the nearest enclosing package and a Package element
                // reports its parent.
                LogMessageHandler?.Invoke(this, new LogEventArgs
                {
                    Message = string.Format(CultureInfo.InvariantCulture, "{0} {1}: new id {2}", element.Name.LocalName, (string)element.Attribute("name") ?? (string)element.Attribute("xmi.id"), id),
                    Package = element.Ancestors(_umlNs + "Package").Select(p => (string)p.Attribute("name")).FirstOrDefault()
                });
            }
        }

        private static long? GetId(XElement element, string tagName, bool styleAlias)
        {
            var value = GetTaggedValue(element, tagName)?.Attribute("value").Value;
            long id;

            // A style value with no alias entry is parsed whole, so "Union=0" yields no id and the
            // element is numbered.
            if (styleAlias && value != null && _alias.IsMatch(value))
                value = _alias.Match(value).Result("${alias}");

            return value != null && long.TryParse(value, out id) ? id : (long?)null;
        }

        private static XElement GetTaggedValue(XElement element, string tagName)
        {
            var taggedValues = element.Element(_umlNs + "ModelElement.taggedValue");

            return taggedValues?.Elements().FirstOrDefault(e => (string)e.Attribute("tag") == tagName);
        }

        private static XElement AddTaggedValue(XElement element, string tagName)
        {
            var taggedValues = element.Element(_umlNs + "ModelElement.taggedValue");
            if (taggedValues == null)
            {
                taggedValues = new XElement(_umlNs + "ModelElement.taggedValue");
                element.AddFirst(taggedValues);
            }

            var taggedValue = new XElement(_umlNs + "TaggedValue", new XAttribute("tag", tagName), new XAttribute("value", ""));
            taggedValues.Add(taggedValue);
            return taggedValue;
        }

        #endregion
    }
}
