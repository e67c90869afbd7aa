// Stand-in for iTextSharp 5, which NuGet does not serve here: only the members that src/CallClassImp.cs calls.
// Reading and signature checks hand on to iTextSharp.LGPLv2.Core, page text to PdfPig.
extern alias lgpl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace iTextSharp.text.pdf
{
    public class PdfReader : IDisposable
    {
        private readonly byte[] bytes;
        private readonly lgpl::iTextSharp.text.pdf.PdfReader reader;
        private UglyToad.PdfPig.PdfDocument document;

        public PdfReader(string filename)
        {
            bytes = File.ReadAllBytes(filename);
            reader = new lgpl::iTextSharp.text.pdf.PdfReader(bytes);
        }

        public AcroFields AcroFields
        {
            get { return new AcroFields(reader.AcroFields); }
        }

        public int NumberOfPages
        {
            get { return reader.NumberOfPages; }
        }

        internal UglyToad.PdfPig.PdfDocument Document
        {
            get { return document ?? (document = UglyToad.PdfPig.PdfDocument.Open(bytes)); }
        }

        public void Dispose()
        {
            reader.Dispose();
            document?.Dispose();
        }
    }

    public class AcroFields
    {
        private readonly lgpl::iTextSharp.text.pdf.AcroFields fields;

        internal AcroFields(lgpl::iTextSharp.text.pdf.AcroFields fields)
        {
            this.fields = fields;
        }

        public List<string> GetSignatureNames()
        {
            return fields.GetSignatureNames().ToList();
        }

        public bool SignatureCoversWholeDocument(string name)
        {
            return fields.SignatureCoversWholeDocument(name);
        }

        public security.PdfPKCS7 VerifySignature(string name)
        {
            return new security.PdfPKCS7(fields.VerifySignature(name));
        }
    }
}

namespace iTextSharp.text.pdf.security
{
    public class PdfPKCS7
    {
        private readonly lgpl::iTextSharp.text.pdf.PdfPkcs7 pkcs7;

        internal PdfPKCS7(lgpl::iTextSharp.text.pdf.PdfPkcs7 pkcs7)
        {
            this.pkcs7 = pkcs7;
        }

        public DateTime SignDate
        {
            get { return pkcs7.SignDate; }
        }

        public Org.BouncyCastle.X509.X509Certificate[] Certificates
        {
            get { return pkcs7.Certificates.ToArray(); }
        }

        public string SignName
        {
            get { return pkcs7.SignName; }
        }

        public bool Verify()
        {
            return pkcs7.Verify();
        }

        public string GetHashAlgorithm()
        {
            return pkcs7.GetHashAlgorithm();
        }

        public string GetDigestAlgorithm()
        {
            return pkcs7.GetDigestAlgorithm();
        }
    }
}

namespace iTextSharp.text.pdf.parser
{
    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfReader reader, int pageNumber)
        {
            // Page text here comes from PdfPig's Page.Text, which joins the page's letters as read
            // rather than rebuilding lines the way iTextSharp 5's location-based extraction does,
            // so spacing and line breaks can differ.
            return reader.Document.GetPage(pageNumber).Text;
        }
    }
}
