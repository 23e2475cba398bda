/*
 * Reads an XML file into an in-memory tree of dictionary groups, their items and each item's
 * values. Load walks three nesting levels: each child of the root becomes a DictionaryItemGroup,
 * each of its children a DictionaryItem, and each of those children a DictionaryItemValue. Groups
 * are appended to DictionaryItemGroups, so calling Load twice accumulates groups rather than
 * replacing them. Most attributes are required, while optional value attributes fall back to null,
 * or to true for Visible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Melvolin.DictionaryItemEnumGenerator
{
	public class GeneratedDictionaryInputDataCollection
	{
		public GeneratedDictionaryInputDataCollection()
		{
			this.DictionaryItemGroups = new List<DictionaryItemGroup>();
		}
		
		/// <summary>
		/// Publicly settable; if it is set to null, Load throws NullReferenceException when it adds
		/// the first group.
		/// </summary>
		public List<DictionaryItemGroup> DictionaryItemGroups { get; set; }

		/// <summary>
		/// Element tag names are never checked: every child at each level is treated as the
		/// matching record. Errors from XElement.Load propagate unchanged.
		/// </summary>
		public void Load(string fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (File.Exists(fileName))
			{
				XElement elements = XElement.Load(fileName);

				foreach (XElement element in elements.Elements())
				{
					// Every group attribute is required, because reading .Value of a missing
					// attribute throws NullReferenceException. Id must parse as Int32, and the two
					// flags must read "true" or "false" in any letter case, or Convert throws
					// FormatException.
					DictionaryItemGroup dictionaryItemGroup = new DictionaryItemGroup()
					{
						Id = Convert.ToInt32(element.Attribute("Id").Value),
						Code = element.Attribute("Code").Value,
						CustomItemAllowed = Convert.ToBoolean(element.Attribute("CustomItemAllowed").Value),
						ColorEditable = Convert.ToBoolean(element.Attribute("ColorEditable").Value),
						Name = element.Attribute("Name").Value,
						Name1 = element.Attribute("Name1").Value,
						Name2 = element.Attribute("Name2").Value,
						Name3 = element.Attribute("Name3").Value,
						Name4 = element.Attribute("Name4").Value
					};

					foreach (XElement innerDictionaryItemElement in element.Elements())
					{
						DictionaryItem dictionaryItem = new DictionaryItem();
						// Read as text here but validated only after the values loop, so a value
						// with no Name is reported before an empty Id or EnumName.
						string id = innerDictionaryItemElement.Attribute("Id").Value;
						string enumName = innerDictionaryItemElement.Attribute("EnumName").Value;
						dictionaryItem.DictionaryItemValues = new List<DictionaryItemValue>();

						foreach (XElement innerDictionaryItemValueElement in innerDictionaryItemElement.Elements())
						{

							// Protected is required, unlike the value attributes read below.
							bool @protected = Convert.ToBoolean(innerDictionaryItemValueElement.Attribute("Protected").Value);
							// Defaults to true when the attribute is absent or empty. For example,
							// Visible="" gives true and Visible="False" gives false.
							bool visible = 
								(innerDictionaryItemValueElement.Attribute("Visible") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Visible").Value)) ?
								Convert.ToBoolean(innerDictionaryItemValueElement.Attribute("Visible").Value) :
								true;

							// Stays null unless the attribute is present and non-empty;
							// non-numeric text throws FormatException.
							int? order = innerDictionaryItemValueElement.Attribute("Order") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Order").Value) ? Convert.ToInt32(innerDictionaryItemValueElement.Attribute("Order").Value) : (int?)null;
							// An empty optional attribute is treated as absent, so consumers see
							// null rather than an empty string.
							string code = innerDictionaryItemValueElement.Attribute("Code") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Code").Value) ? innerDictionaryItemValueElement.Attribute("Code").Value : null;
							int? value = innerDictionaryItemValueElement.Attribute("Value") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Value").Value) ? Convert.ToInt32(innerDictionaryItemValueElement.Attribute("Value").Value) : (int?)null;
							string color = innerDictionaryItemValueElement.Attribute("Color") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Color").Value) ? innerDictionaryItemValueElement.Attribute("Color").Value : null;
							string environmentName = innerDictionaryItemValueElement.Attribute("Environment") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Environment").Value) ? innerDictionaryItemValueElement.Attribute("Environment").Value : null;
							string name = innerDictionaryItemValueElement.Attribute("Name") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Name").Value) ? innerDictionaryItemValueElement.Attribute("Name").Value : null;
							string name1 = innerDictionaryItemValueElement.Attribute("Name1") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Name1").Value) ? innerDictionaryItemValueElement.Attribute("Name1").Value : null;
							string name2 = innerDictionaryItemValueElement.Attribute("Name2") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Name2").Value) ? innerDictionaryItemValueElement.Attribute("Name2").Value : null;
							string name3 = innerDictionaryItemValueElement.Attribute("Name3") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Name3").Value) ? innerDictionaryItemValueElement.Attribute("Name3").Value : null;
							string name4 = innerDictionaryItemValueElement.Attribute("Name4") != null && !string.IsNullOrEmpty(innerDictionaryItemValueElement.Attribute("Name4").Value) ? innerDictionaryItemValueElement.Attribute("Name4").Value : null;

							// Name is the only required text on a value, and the message carries
							// the group Code to locate the failing group.
							if (string.IsNullOrEmpty(name))
								throw new ArgumentNullException(string.Format("{0}: hiányzik a Name", dictionaryItemGroup.Code));

							dictionaryItem.DictionaryItemValues.Add(new DictionaryItemValue()
							{
								Name = name,
								Name1 = name1,
								Name2 = name2,
								Name3 = name3,
								Name4 = name4,								
								EnvironmentName = environmentName,
								Protected = @protected,
								Visible = visible,
								Order = order,
								Code = code,
								Value = value,
								Color = color
							});
						}

						if (string.IsNullOrEmpty(enumName))
							throw new ArgumentNullException(string.Format("{0}: hiányzik a Name", dictionaryItemGroup.Code));

						if (string.IsNullOrEmpty(id))
							throw new ArgumentNullException(string.Format("{0}_{1}: hiányzik az Id", dictionaryItemGroup.Code, enumName));

						// Conversion happens only after the emptiness check; non-numeric text
						// still throws FormatException.
						dictionaryItem.Id = Convert.ToInt32(id);
						dictionaryItem.EnumName = enumName;					
						// Items already exists from DictionaryItemGroup's initializer, so no
						// allocation is needed here.
						dictionaryItemGroup.Items.Add(dictionaryItem);
					}

					// A group is added only once all its items parse. After an exception, groups
					// from earlier elements remain in the list, leaving a partial load.
					this.DictionaryItemGroups.Add(dictionaryItemGroup);
				}
			}
			else
			{
				throw new FileNotFoundException(fileName);
			}
		}
	}

	public class DictionaryItemGroup
	{
		public int Id { get; set; }
		public string Code { get; set; }
		public bool CustomItemAllowed { get; set; }
		public bool ColorEditable { get; set; }
		public string Name { get; set; }
		public string Name1 { get; set; }
		public string Name2 { get; set; }
		public string Name3 { get; set; }
		public string Name4 { get; set; }
		public List<DictionaryItem> Items { get; set; } = new List<DictionaryItem>();
	}

	public class DictionaryItem
	{
		public int Id { get; set; }
		public string EnumName { get; set; }
		public List<DictionaryItemValue> DictionaryItemValues { get; set; } = new List<DictionaryItemValue>();
	}

	public class DictionaryItemValue
	{
		public string EnvironmentName { get; set; }
		public string Name { get; set; }
		public string Name1 { get; set; }
		public string Name2 { get; set; }
		public string Name3 { get; set; }
		public string Name4 { get; set; }
		public bool Protected { get; set; }
		public bool Visible { get; set; }
		/// <summary>
		/// Null when the source attribute was missing or empty.
		/// </summary>
		public int? Order { get; set; }
		public string Code { get; set; }
		/// <summary>
		/// Null when the source attribute was missing or empty, as opposed to a parsed zero.
		/// </summary>
		public int? Value { get; set; }
		public string Color { get; set; }
	}
}
