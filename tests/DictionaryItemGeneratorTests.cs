/*
 * Checks the dictionary item generator. It reads semicolon-separated rows naming a group code and
 * table, plus an XML file of groups, then writes one SQL insert script per row into a folder and
 * all enums into one C# file.
 */
using System;
using System.IO;
using Melvolin.DictionaryItemEnumGenerator;
using Xunit;

namespace Melvolin.Tests
{
    public class DictionaryItemGeneratorTests
    {
        /// <summary>
        /// Two groups: item 10 of Nem has a fully filled value and one with an apostrophe, Visible
        /// false, Environment and Color; item 20 of Szin has a value with only Name and Protected.
        /// </summary>
        internal const string Kres =
            "<DictionaryItemGroups>" +
            "<DictionaryItemGroup Id='1' Code='Nem' CustomItemAllowed='false' ColorEditable='false' Name='Nem' Name1='' Name2='' Name3='' Name4=''>" +
            "<DictionaryItem Id='10' EnumName='Ferfi'>" +
            "<DictionaryItemValue Name='Férfi' Name1='Male' Protected='false' Order='1' Code='F' Value='1' />" +
            "<DictionaryItemValue Name=\"O'Neil\" Protected='false' Visible='false' Environment='Dev' Color='#fff' />" +
            "</DictionaryItem></DictionaryItemGroup>" +
            "<DictionaryItemGroup Id='2' Code='Szin' CustomItemAllowed='true' ColorEditable='true' Name='Szín' Name1='' Name2='' Name3='' Name4=''>" +
            "<DictionaryItem Id='20' EnumName='Piros'><DictionaryItemValue Name='Piros' Protected='false' /></DictionaryItem>" +
            "</DictionaryItemGroup></DictionaryItemGroups>";

        /// <summary>
        /// The file names are fixed because BuildTaskTests points the build task at the same two
        /// files.
        /// </summary>
        internal static string WriteInputs(string directory, string rows)
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "DictionaryItems.txt"), rows);
            File.WriteAllText(Path.Combine(directory, "GeneratedDictionaryItems.kres"), Kres);
            return directory;
        }

        [Fact]
        public void GeneratesScriptsAndEnums()
        {
            var dir = WriteInputs(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), "Nem;T_NEM;false;Core\r\nSzin;T_SZIN;true;Core\r\n");

            Generator.Generate(Path.Combine(dir, "DictionaryItems.txt"), Path.Combine(dir, "GeneratedDictionaryItems.kres"), Path.Combine(dir, "dev"), Path.Combine(dir, "Enums", "GeneratedEnums.cs"));

            var nem = File.ReadAllLines(Path.Combine(dir, "dev", "Nem.sql"));
            Assert.Equal(2, nem.Length);
            // Each value gives one insert line: Id comes from the enclosing DictionaryItem,
            // strings are N-prefixed with quotes doubled, missing attributes become NULL, and
            // Visible is 1 unless set false.
            Assert.StartsWith("INSERT INTO T_NEM (Id, Name, Name1, Name2, Name3, Name4, Code, Value, [Order], Visible, Protected, Color, Environment) VALUES ", nem[0]);
            Assert.EndsWith("VALUES (10, N'Férfi', N'Male', NULL, NULL, NULL, N'F', 1, 1, 1, 0, NULL, NULL)", nem[0]);
            Assert.EndsWith("VALUES (10, N'O''Neil', NULL, NULL, NULL, NULL, NULL, NULL, NULL, 0, 0, N'#fff', N'Dev')", nem[1]);
            Assert.EndsWith("VALUES (20, N'Piros', NULL, NULL, NULL, NULL, NULL, NULL, NULL, 1, 1, NULL, NULL)", File.ReadAllText(Path.Combine(dir, "dev", "Szin.sql")).Trim());

            var enums = File.ReadAllText(Path.Combine(dir, "Enums", "GeneratedEnums.cs"));
            Assert.Contains("namespace Kreta.Enums", enums);
            // One enum per group, named by its code, with one member per item valued by its Id and
            // newline-only line endings.
            Assert.Contains("public enum Nem\n    {\n        Ferfi = 10,\n    }", enums);
            Assert.Contains("public enum Szin\n    {\n        Piros = 20,\n    }", enums);
        }

        /// <summary>
        /// A row naming a group absent from the XML must fail with the group code in the message.
        /// </summary>
        [Fact]
        public void UnknownGroupIsNamed()
        {
            var dir = WriteInputs(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), "Nincs;T_X;false;Core\n");

            var exception = Assert.Throws<ArgumentException>(() => Generator.Generate(Path.Combine(dir, "DictionaryItems.txt"), Path.Combine(dir, "GeneratedDictionaryItems.kres"), Path.Combine(dir, "dev"), Path.Combine(dir, "GeneratedEnums.cs")));
            Assert.Contains("Nincs", exception.Message);
        }
    }
}
