/*
 * Checks that XmlHelper serializes an object to a file and back, signs documents with an RSA key,
 * and verifies them. Verification must fail after an edit inside the signed content but pass after
 * one outside a signed element. Two signatures or none make verification throw, and a missing file
 * gives ArgumentException. Person is also the row type for the spreadsheet tests.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using WELVAVEX.Common.Utilities.Helpers;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// Person has no Equals override, so tests compare it property by property.
    /// </summary>
    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public DateTime Born { get; set; }
    }

    public class XmlHelperTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("xmlhelper").FullName;
        /// <summary>
        /// One 2048-bit key signs and verifies within a test and is disposed with the test
        /// instance.
        /// </summary>
        private readonly RSA _rsa = RSA.Create(2048);

        public void Dispose()
        {
            _rsa.Dispose();
            Directory.Delete(_folder, true);
        }

        private string SignedFile()
        {
            string path = Path.Combine(_folder, "signed.xml");
            // Whitespace is preserved so that the saved and reloaded text matches what was signed.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<order><item id=\"a\">1</item></order>");
            XmlHelper.SignXmlDocument(doc, _rsa);
            doc.Save(path);
            return path;
        }

        [Fact]
        public void ObjectRoundTripsThroughAFile()
        {
            string path = Path.Combine(_folder, "person.xml");
            var person = new Person { Name = "Ada", Age = 36, Born = new DateTime(1815, 12, 10) };

            XmlHelper.WriteToXmlFile(path, person);
            var read = XmlHelper.ReadFromXmlFile<Person>(path);

            Assert.Equal(person.Name, read.Name);
            Assert.Equal(person.Age, read.Age);
            Assert.Equal(person.Born, read.Born);
        }

        [Fact]
        public void SignedFileVerifiesUntilChanged()
        {
            string path = SignedFile();
            Assert.True(XmlHelper.VerifySignatureOfXmlFile(path, _rsa));

            // Changing one text value in the saved file must make the signature check fail.
            File.WriteAllText(path, File.ReadAllText(path).Replace(">1<", ">2<"));
            Assert.False(XmlHelper.VerifySignatureOfXmlFile(path, _rsa));
        }

        [Fact]
        public void SignsTheElementNamedByUri()
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<order><item Id=\"first\">1</item><item>2</item></order>");
            XmlHelper.SignXmlDocument(doc, _rsa, "first");

            // The edited node is the one before the root's last child, outside the element with Id
            // first. Verification is expected still to pass, showing that only the element named
            // by the reference is covered.
            doc.DocumentElement.LastChild.PreviousSibling.InnerText = "changed outside the signed element";
            Assert.True(XmlHelper.VerifyXmlDocument(doc, _rsa));
        }

        [Fact]
        public void MissingOrDoubleSignatureThrows()
        {
            string path = SignedFile();
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(path);
            XmlHelper.SignXmlDocument(doc, _rsa);
            // Signing an already signed document leaves two signatures, and verification throws
            // rather than returning false.
            Assert.Throws<CryptographicException>(() => XmlHelper.VerifyXmlDocument(doc, _rsa));

            XmlHelper.RemoveSignatureFromXmlFile(path);
            // Once the signature is removed, verifying throws instead of returning false.
            Assert.Throws<CryptographicException>(() => XmlHelper.VerifySignatureOfXmlFile(path, _rsa));
        }

        [Fact]
        public void BadPathThrows()
        {
            string missing = Path.Combine(_folder, "missing.xml");

            // A missing path throws ArgumentException, not a file-not-found error.
            Assert.Throws<ArgumentException>(() => XmlHelper.VerifySignatureOfXmlFile(missing, _rsa));
            Assert.Throws<ArgumentException>(() => XmlHelper.RemoveSignatureFromXmlFile(missing));
        }
    }
}
