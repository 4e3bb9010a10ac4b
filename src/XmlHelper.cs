using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace WELVAVEX.Common.Utilities.Helpers
{
    /// <summary>
    /// Provides methods to read and write to xml files. 
    /// The types in which the class can be read and written must be completely serializable.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Writes the given object instance to an XML file.
        /// Only Public properties and variables will be written to the file. These can be any type though, 
        /// even other classes.
        /// If there are public properties/variables that you do not want written to the file, decorate them with the 
        /// [XmlIgnore] attribute.
        /// Object type must have a parameterless constructor.
        /// </summary>
        /// <typeparam name="T">The type of object being written to the XML file.</typeparam>
        /// <param name="filePath">The file path to write the object instance to.</param>
        /// <param name="objectToWrite">The object instance to write to the XML file.</param>
        /// <param name="append">If false the file will be overwritten if it already exists. If true the contents will be appended to the file.</param>
        public static void WriteToXmlFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
        {
            TextWriter writer = null;
            var ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                writer = new StreamWriter(filePath, append);
                serializer.Serialize(writer, objectToWrite, ns);
            }
            finally
            {
                writer?.Close();
            }
        }

        /// <summary>
        /// Reads an object instance from an XML file.
        /// <para>Object type must have a parameterless constructor.</para>
        /// </summary>
        /// <typeparam name="T">The type of object to read from the XML.</typeparam>
        /// <param name="filePath">The file path to read the object instance from.</param>
        /// <returns>Returns a new instance of the object read from the XML file.</returns>
        public static T ReadFromXmlFile<T>(string filePath) where T : new()
        {
            XmlReader reader = null;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings { CheckCharacters = false };
                reader = XmlReader.Create(filePath, settings);
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(reader);
            }
            finally
            {
                reader?.Close();
            }
        }

        /// <summary>
        /// Writes the given object instance to an XML file and signs it.
        /// <para>Object type must have a parameterless constructor.</para>
        /// </summary>
        /// <typeparam name="T">The type of object being written to the XML file.</typeparam>
        /// <param name="filePath">The file path to write the object instance to.</param>
        /// <param name="objectToWrite">The object instance to write to the XML file.</param>
        /// <param name="append">If false the file will be overwritten if it already exists. If true the contents will be appended to the file.</param>
        /// <param name="uri">The ID of the signature</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="CryptographicException"></exception>
        public static void WriteToSignedXmlFile<T>(string filePath, T objectToWrite, bool append, string uri = "") where T : class, new()
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath), "FilePath parameter cannot be null");
            }
            if (objectToWrite == null)
            {
                throw new ArgumentNullException(nameof(objectToWrite), "ObjectToWrite parameter cannot be null");
            }
            // Write the XML file
            WriteToXmlFile(filePath, objectToWrite, append);
            // Sign the file
            AddSignatureToXmlFile(filePath, uri);
            // Verify the signature of the file
            if (!VerifySignatureOfXmlFile(filePath))
            {
                throw new CryptographicException("XML file signature is not valid");
            }
        }

        /// <summary>
        /// Writes the given object instance to an XML file and signs it.
        /// <para>Object type must have a parameterless constructor.</para>
        /// </summary>
        /// <typeparam name="T">The type of object being written to the XML file.</typeparam>
        /// <param name="filePath">The file path to write the object instance to.</param>
        /// <param name="objectToWrite">The object instance to write to the XML file.</param>
        /// <param name="append">If false the file will be overwritten if it already exists. If true the contents will be appended to the file.</param>
        public static void WriteToSignedXmlFile<T>(string filePath, T objectToWrite, bool append = false) where T : class, new()
        {
            WriteToSignedXmlFile(filePath, objectToWrite, append, "");
        }

        /// <summary>
        /// Reads an object instance from a signed XML file.
        /// <para>Object type must have a parameterless constructor.</para>
        /// </summary>
        /// <typeparam name="T">The type of object to read from the XML.</typeparam>
        /// <param name="filePath">The file path to read the object instance from.</param>
        /// <returns>Returns a new instance of the object read from the signed XML file.</returns>
        public static T ReadFromSignedXmlFile<T>(string filePath) where T : new()
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path: " + filePath, nameof(filePath));
            }
            if (!VerifySignatureOfXmlFile(filePath))
            {
                throw new CryptographicException("XML file signature is not valid");
            }

            return ReadFromXmlFile<T>(filePath);
        }

        #region XML Signature

        /// <summary>
        /// Reads an object instance from a signed XML file.
        /// <para>Object type must have a parameterless constructor.</para>
        /// </summary>
        /// <typeparam name="T">The type of object to read from the XML.</typeparam>
        /// <param name="filePath">The file path to read the object instance from.</param>
        /// <returns>Returns a new instance of the object read from the signed XML file.</returns>
        public static T ReadFromLdSignedXmlFile<T>(string filePath) where T : new()
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path: " + filePath, nameof(filePath));
            }
            if (!VerifySignatureOfLDXmlFile(filePath))
            {
                throw new CryptographicException("XML file signature is not valid");
            }

            return ReadFromXmlFile<T>(filePath);
        }

        /// <summary>
        /// Ads signature to an existing signed XML file. Signs the file with the RSA private key from the user credentails.
        /// </summary>
        /// <param name="filePath">File path to the XML file to sign.</param>
        public static void AddSignatureToXmlFile(string filePath, string uri = "")
        {
            try
            {
                // Create a new XML document with preserved white space
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.Load(filePath);
                // Sign the XML document
                SignXmlDocument(doc, GetKey(true), uri);
                // Save the XML file
                doc.Save(filePath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Removes the signature from a signed xml file.
        /// </summary>
        /// <param name="filePath"> File path to the XML file.</param>
        public static void RemoveSignatureFromXmlFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path: " + filePath, nameof(filePath));
            }
            // Get the signature element and remove it.
            XNamespace ns = "http://www.w3.org/2000/09/xmldsig#";
            var doc = XDocument.Load(filePath, LoadOptions.PreserveWhitespace);
            var signature = doc.Descendants(ns + "Signature");
            var signatureElements = signature as XElement[] ?? signature.ToArray();
            if (signatureElements.Any())
            {
                // Remove the elements
                signatureElements.Remove();
                // Save the XML file
                doc.Save(filePath);
            }
        }

        /// <summary>
        /// Verifies the signature of an XML file against an asymmetric algorithm and returns the result.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="rsa">RSA key</param>
        /// <returns></returns>
        public static bool VerifySignatureOfXmlFile(string filePath, RSA rsa)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path: " + filePath, nameof(filePath));
            }
            // Create a new XML document with preserved white space
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(filePath);
            // Verify the signature
            return VerifyXmlDocument(doc, rsa);
        }


        public static bool VerifySignatureOfXmlFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path: " + filePath, nameof(filePath));
            }
            // Create a new XML document with preserved white space
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(filePath);
            // Verify the signature
            return VerifyXmlDocument(doc, GetKey(false));
        }

        public static bool VerifySignatureOfLDXmlFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path: " + filePath, nameof(filePath));
            }
            // Create a new XML document with preserved white space
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(filePath);
            // Verify the signature
            return VerifyXmlDocument(doc, GetLdKey());
        }
        /// <summary>
        /// https://www.w3.org/TR/xmldsig-core/#sec-Signature
        /// Signs an XML document and adds the signature to the document.
        /// </summary>
        /// <param name="xmlDoc">Document to sign.</param>
        /// <param name="rsaKey">RSA private key for signing.</param>
        /// <param name="uri"></param>
        /// https://www.w3.org/TR/xmldsig-core/#sec-ReferenceProcessingModel
        /// He URIs in the same-document reference form a fragment identifier according to [RFC3986]. Example reference URIs might be http://example.com/bar.xml#chapter1, http://example.com/bar.xml, and #chapter1.

        public static void SignXmlDocument(XmlDocument xmlDoc, RSA rsaKey, string uri = "")
        {
            if (xmlDoc == null)
            {
                throw new ArgumentNullException(nameof(xmlDoc), "XmlDocument parameter cannot be null");
            }
            if (rsaKey == null)
            {
                throw new ArgumentNullException(nameof(rsaKey), "RSA parameter cannot be null");
            }
            // Create a SignedXml object.
            var signedXml = new SignedXml(xmlDoc)
            {
                SigningKey = rsaKey
            };
            //Id attribute is the way to define link from the signature to the containing element.
            //In XML documents we use Id attribute to identify that an element is an Xml element.
            var reference = new Reference();
            // "" = Empty URI = Apply signature on parent node. (This should be ok for just the message body)
            if (string.IsNullOrEmpty(uri))
            {
                reference.Uri = "";
            }
            else
            {
                // If we have an id, we will sign this element instead
                reference.Uri = "#" + uri;
            }
            // define Transform that means (https://www.w3.org/TR/XSLT/#section-Result-Tree-Construction)
            // whether you need to use specific transformation in this reference. 
            // The purpose of transformation (Ex: XSLT Transform) is modifying resource and returning it. 
            var env = new XmlDsigEnvelopedSignatureTransform();
            //set Transform for our reference. 
            reference.AddTransform(env);
            // Add an element to the signature.
            signedXml.AddReference(reference);
            // Compute the signature
            signedXml.ComputeSignature();
            // Get the XML representation of the "Signature" element.
            // Ref:http://www.w3.org/TR/2008/REC-xmldsig-core-20080610/#sec-Signature
            XmlElement xmlDigitalSignature = signedXml.GetXml();
            // Append the element to the XML document.
            xmlDoc.DocumentElement?.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
        }

        /// <summary>
        /// Verifies the signature of an XML document against an asymmetric 
        /// algorithm and returns the result.
        /// </summary>
        public static bool VerifyXmlDocument(XmlDocument xmlDoc, RSA rsaKey)
        {
            if (xmlDoc == null)
            {
                throw new ArgumentNullException(nameof(xmlDoc), "XmlDocument parameter cannot be null");
            }
            if (rsaKey == null)
            {
                throw new ArgumentNullException(nameof(rsaKey), "RSA parameter cannot be null");
            }
            // Create a new SignedXml object.
            var signedXml = new SignedXml(xmlDoc);

            // Retrieve the value of the "Signature" element.
            var nodeList = xmlDoc.GetElementsByTagName("Signature");

            // Throw exceptions if no signature has been found.
            if (nodeList.Count <= 0)
            {
                throw new CryptographicException("Verification failed: No Signature was found in the document.");
            }
            // Only one signature can be present
            if (nodeList.Count >= 2)
            {
                throw new CryptographicException("Verification failed: More that one signature was found for the document.");
            }
            // Load the first <signature> node.
            signedXml.LoadXml((XmlElement)nodeList[0]);

            // Check the signature and return the result.
            return signedXml.CheckSignature(rsaKey);
        }
        #endregion


        #region Private Methods

        private static RSACryptoServiceProvider GetKey(bool includePriv)
        {
            String publicOrPrivateKeyAsText;
            if (includePriv)
            {
                var xmlPrivateCreds = EncryptionHelper.DecryptCredentials("");
                var xmlPrivate = xmlPrivateCreds.UserName + xmlPrivateCreds.Password;
                publicOrPrivateKeyAsText = Encoding.UTF8.GetString(Convert.FromBase64String(xmlPrivate));
            }
            else
            {
                var xmlPublicCreds = EncryptionHelper.DecryptCredentials("");
                var xmlPublic = xmlPublicCreds.UserName + xmlPublicCreds.Password;
                publicOrPrivateKeyAsText = Encoding.UTF8.GetString(Convert.FromBase64String(xmlPublic));
            }
            var rsa = new RSACryptoServiceProvider(2048);
            rsa.FromXmlString(publicOrPrivateKeyAsText);

            return rsa;
        }

        private static RSACryptoServiceProvider GetLdKey()
        {
            var xmlPrivateCreds = EncryptionHelper.DecryptCredentials("");
            var xmlPrivate = xmlPrivateCreds.UserName + xmlPrivateCreds.Password;
            var publicOrPrivateKeyAsText = Encoding.UTF8.GetString(Convert.FromBase64String(xmlPrivate));

            var rsa = new RSACryptoServiceProvider(2048);
            rsa.FromXmlString(publicOrPrivateKeyAsText);

            return rsa;
        }
        #endregion
    }
}
