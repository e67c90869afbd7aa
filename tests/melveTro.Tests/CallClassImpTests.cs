/*
 * Tests CallClassImp against PDFs built on the fly with the LGPL iTextSharp port. Each test writes
 * a one-paragraph PDF to a temp file, optionally signs it with a shared self-signed RSA
 * certificate, optionally tampers with the saved bytes, then checks the status code and string the
 * implementation returns. The static key must exist before any certificate is made, and MakePdf
 * tampers only after signing, so the signature was made over the untouched bytes.
 */
extern alias lgpl;
using System;
using System.IO;
using lgpl::iTextSharp.text;
using lgpl::iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace melveTro.Tests
{
    public class CallClassImpTests
    {
        /// <summary>
        /// The words are separated by U+3000 ideographic spaces rather than ASCII spaces, and tests
        /// put a yyyy/MM/dd date right after the label.
        /// </summary>
        private const string Validity = "유\u3000효\u3000기\u3000간\u3000:\u3000";
        /// <summary>
        /// Static initializers run in textual order, so key is set before cert calls
        /// MakeCertificate; declaring cert first would leave key null there.
        /// </summary>
        private static readonly AsymmetricCipherKeyPair key = MakeKey();
        private static readonly X509Certificate cert = MakeCertificate(DateTime.UtcNow.AddYears(1));
        private readonly ICallClass security = new CallClassImp();

        private static AsymmetricCipherKeyPair MakeKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            return generator.GenerateKeyPair();
        }

        private static X509Certificate MakeCertificate(DateTime notAfter)
        {
            var generator = new X509V3CertificateGenerator();
            // Serial 4242 and the subject name are what the signed-PDF test looks for in the
            // returned string.
            generator.SetSerialNumber(BigInteger.ValueOf(4242));
            generator.SetIssuerDN(new X509Name("CN=Test Signer"));
            generator.SetSubjectDN(new X509Name("CN=Test Signer"));
            // The window opens a year and a day before notAfter; with notAfter one day ago, it
            // runs from about a year and two days ago to yesterday, so that certificate is already
            // expired.
            generator.SetNotBefore(notAfter.AddYears(-1).AddDays(-1));
            generator.SetNotAfter(notAfter);
            generator.SetPublicKey(key.Public);
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", key.Private));
        }

        private static string MakePdf(string text, bool signed, Action<Stream> change = null, X509Certificate signer = null)
        {
            var output = new MemoryStream();
            var document = new Document();
            PdfWriter.GetInstance(document, output);
            document.Open();
            var font = BaseFont.CreateFont("/usr/share/fonts/truetype/nanum/NanumGothic.ttf", BaseFont.IDENTITY_H, BaseFont.EMBEDDED);
            document.Add(new Paragraph(text, new Font(font, 12)));
            document.Close();
            if (signed) {
                var reader = new PdfReader(output.ToArray());
                output = new MemoryStream();
                var stamper = PdfStamper.CreateSignature(reader, output, '\0');
                // The PDF is always signed with key.Private; a passed signer certificate carries
                // the same public key, so only its validity dates differ from cert.
                stamper.SignatureAppearance.SetCrypto(key.Private, new[] { signer ?? cert }, null, PdfSignatureAppearance.WincerSigned);
                stamper.Close();
            }
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            File.WriteAllBytes(path, output.ToArray());
            // File.Open with FileMode.Open defaults to read-write access, which the tampering
            // callbacks need.
            using (var file = File.Open(path, FileMode.Open)) {
                change?.Invoke(file);
            }
            return path;
        }

        private static void AlterHeader(Stream pdf)
        {
            // Offset 10 lies in the first signed byte range, so rewriting it breaks the digest
            // without touching the stored signature.
            pdf.Position = 10;
            pdf.WriteByte(0x41);
        }

        private static void Append(Stream pdf)
        {
            pdf.Seek(0, SeekOrigin.End);
            // Three bytes added after the file's end fall outside the signed byte range, so the
            // signature no longer covers the whole document.
            pdf.Write(new byte[] { 0x0A, 0x25, 0x0A }, 0, 3);
        }

        [Fact]
        public void AddSums()
        {
            int result = 0;
            security.Add(2, 3, ref result);
            Assert.Equal(5, result);
        }

        [Fact]
        public void VerifyPdfSignatureNamesSignerOfSignedPdf()
        {
            string path = MakePdf(Validity + "2099/12/31", true);
            int result = 0;
            string ret = security.verifyPdfSignature(path, ref result);
            Assert.Equal(1, result);
            Assert.StartsWith("intechsvc$" + path + "$Test Signer$", ret);
            Assert.Contains("$CN=Test Signer$4242$", ret);
        }

        [Fact]
        public void VerifyPdfSignatureRejectsUnsignedAppendedAlteredAndExpiredPdf()
        {
            // Starting from 9 shows each call overwrites result; the unsigned case yields 0, the
            // tampered and expired ones -1.
            int result = 9;
            Assert.Equal("NONE", security.verifyPdfSignature(MakePdf("x", false), ref result));
            Assert.Equal(0, result);
            Assert.Equal("NONE", security.verifyPdfSignature(MakePdf("x", true, Append), ref result));
            Assert.Equal(-1, result);
            result = 9;
            Assert.Equal("NONE", security.verifyPdfSignature(MakePdf("x", true, AlterHeader), ref result));
            Assert.Equal(-1, result);
            result = 9;
            Assert.Equal("NONE", security.verifyPdfSignature(MakePdf("x", true, null, MakeCertificate(DateTime.UtcNow.AddDays(-1))), ref result));
            Assert.Equal(-1, result);
        }

        [Fact]
        public void ExtractTextFromPdfGivesValidityDate()
        {
            Assert.Equal("2099/12/31", security.extractTextFromPdf(MakePdf("문서 " + Validity + "2099/12/31", false)));
            Assert.Equal("NONE", security.extractTextFromPdf(MakePdf("no date here", false)));
        }

        [Theory]
        [InlineData(Validity + "2099/12/31", 1)]
        [InlineData("Expirationdate\u3000:\u30002000/01/01", 0)]
        [InlineData("no date here", -1)]
        [InlineData(Validity + "31.12.2099", -1)]
        public void CheckValidDate(string text, int expected)
        {
            Assert.Equal(expected, security.checkValidDate(MakePdf(text, false)));
        }

        [Fact]
        public void ViewCertificateReturnsOnAlteredSignature()
        {
            security.viewCertificate(MakePdf("x", true, AlterHeader));
        }
    }
}
