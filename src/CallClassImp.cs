/*
 * Reads PDF files with iTextSharp to check their digital signatures and to pull an expiry date out
 * of the page text. It exposes the results through ICallClass under a fixed GUID. The signature
 * methods open a PdfReader, list the AcroFields signature names and inspect the PdfPKCS7 object of
 * the first signature. The text methods join the extracted text of every page and search it for a
 * label followed by a date. Each method opens and disposes its own reader, so calls share no state
 * and can be made in any order.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using iTextSharp.text.pdf.parser;
using Org.BouncyCastle.Asn1.X509;

namespace melveTro
{
    [Guid("F3F6B91E-1FB0-4DDA-927D-A48108A205EA")]
    public class CallClassImp : ICallClass
    {
        public void Add(int a, int b, ref int outResult)
        {
            outResult = a + b;
        }

        // 자동화 프로세스용
        public void viewCertificate(string pdfFile) 
        {
            using PdfReader reader = new PdfReader(pdfFile);
            AcroFields af = reader.AcroFields;
            List<string> names = af.GetSignatureNames();

            foreach (string name in names)
            {
                PdfPKCS7 pkcs7 = af.VerifySignature(name);

                // Verify checks the signature against the signed bytes. On failure nothing is
                // shown, and because the method returns after the dialog, only the first signature
                // is ever displayed.
                if (!pkcs7.Verify())
                {
                    return;
                }

                Org.BouncyCastle.X509.X509Certificate cert0 = pkcs7.Certificates[0];
                // The BouncyCastle certificate is re-encoded to DER so the Windows certificate
                // class can import it and show the standard certificate dialog.
                X509Certificate2 _cert = new X509Certificate2();
                _cert.Import(cert0.GetEncoded());
                X509Certificate2UI.DisplayCertificate(_cert);
                return;
            }
        }

        // PDF FILE 체크 후 성공이면 name(사업자명) 넘김
        public string verifyPdfSignature(string pdfFile, ref int outResult)
        {
            using PdfReader reader = new PdfReader(pdfFile);
            AcroFields af = reader.AcroFields;
            // outResult is 0 when the file has no signatures and -1 when the first signature fails
            // the coverage, integrity or current-validity check. It is 1 with a '$'-separated
            // summary on success, and -2 with the exception message when anything inside this try
            // throws.
            try {
                List<string> names = af.GetSignatureNames();

                if (names.Count() == 0) {
                    outResult = 0;
                    return "NONE";
                } else {

                    // Every path through this body returns, so only the first signature name is
                    // checked and any later signatures are never examined.
                    foreach (string name in names) {
                        // 서명후 파일 수정 했니??
                        if (!af.SignatureCoversWholeDocument(name)) {
                            outResult = -1;
                            return "NONE";
                        }

                        // 서명 무결성 확인
                        PdfPKCS7 pkcs7 = af.VerifySignature(name);
                        if (!pkcs7.Verify()) {
                            outResult = -1;
                            return "NONE";
                        }

                        DateTime signDate = pkcs7.SignDate;
                        Org.BouncyCastle.X509.X509Certificate[] certChain = pkcs7.Certificates;

                        string signName = pkcs7.SignName;    // 서명자명 추출
                        string hashAlgo = pkcs7.GetHashAlgorithm();
                        string digestAlgo = pkcs7.GetDigestAlgorithm();

                        // The first certificate in the embedded list supplies the validity dates,
                        // serial number and issuer that are reported below.
                        Org.BouncyCastle.X509.X509Certificate cert0 = pkcs7.Certificates[0];

                        DateTime validFrom = cert0.NotBefore;
                        DateTime validTo = cert0.NotAfter;
                        Org.BouncyCastle.Math.BigInteger sno = cert0.SerialNumber;
                        string algName = cert0.SigAlgName;
                        string oid = cert0.SigAlgOid;
                        X509Name subjectDN = cert0.SubjectDN;
                        Org.BouncyCastle.Asn1.DerBitString subjectUniqueID = cert0.SubjectUniqueID;
                        int ver = cert0.Version;
                        X509Name issuerDN = cert0.IssuerDN;
                        Org.BouncyCastle.Asn1.DerBitString issuerUniqueID = cert0.IssuerUniqueID;
                        // IsValidNow compares against the machine's current clock, so the same
                        // file can pass now and fail once the certificate's NotAfter has passed.
                        bool isValid = cert0.IsValidNow;
                        // 체크하는 날짜에 유효한지
                        if (!isValid) {
                            outResult = -1;
                            return "NONE";
                        }

                        // The fields follow a fixed prefix, joined by '$' in this order: path,
                        // signer name, sign date, digest algorithm, issuer DN, serial, validity
                        // start and validity end. The DateTime values use the current culture's
                        // default string form.
                        string ret = "intechsvc$" + pdfFile + "$" + signName + "$" + signDate + "$" + digestAlgo + "$" + issuerDN + "$" + sno + "$" + validFrom + "$" + validTo;
                        outResult = 1;
                        return ret;
                    }

                    outResult = 0;
                    return "NONE";
                }
            } catch (Exception ex) {
                // Only exceptions thrown after the reader is opened reach this handler, and the
                // exception message is returned in place of the summary.
                outResult = -2;
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns up to ten characters that follow the validity label in the combined text of all
        /// pages, or "NONE" when the label is absent.
        /// </summary>
        public string extractTextFromPdf(string pdfFile)
        {
            using (var reader = new PdfReader(pdfFile))
            {
                var text = new StringBuilder();
                // PdfReader numbers pages from 1, so the loop runs from 1 through NumberOfPages
                // inclusive.
                for (var i = 1; i <= reader.NumberOfPages; i++)
                {
                    var pageText = PdfTextExtractor.GetTextFromPage(reader, i);

                    // 출력물안에 잡동사니가 섞임
                    pageText = pageText.Replace("\0", string.Empty);
                    text.Append(pageText);
                }

                string pdfText = text.ToString();
                // The label's characters are separated by U+3000 ideographic spaces, so a version
                // with ordinary spaces would not match the extracted text.
                string startStr = "유\u3000효\u3000기\u3000간\u3000:\u3000";

                int startIdx = pdfText.IndexOf(startStr, 0);
                if (startIdx == -1) {
                    return "NONE";
                }

                // Math.Min keeps Substring in range near the end of the text: if only 6 characters
                // follow the label, 6 are returned instead of an exception being thrown.
                string returnStr = pdfText.Substring(startIdx + startStr.Length, Math.Min(10, pdfText.Length - startIdx - startStr.Length));

                return returnStr;
            }
        }

        /// <summary>
        /// Returns 1 when the date after the label is today or later, and 0 when it has passed.
        /// Returns -1 when neither label is found or the text is not a yyyy/MM/dd date.
        /// </summary>
        public int checkValidDate(string pdfFile)
        {
            using (var reader = new PdfReader(pdfFile))
            {
                var text = new StringBuilder();
                for (var i = 1; i <= reader.NumberOfPages; i++)
                {
                    var pageText = PdfTextExtractor.GetTextFromPage(reader, i);

                    // 출력물안에 잡동사니가 섞임
                    pageText = pageText.Replace("\0", string.Empty);
                    text.Append(pageText);
                }

                string pdfText = text.ToString();
                string startStr = "유\u3000효\u3000기\u3000간\u3000:\u3000";
                int startIdx = pdfText.IndexOf(startStr, 0);
                if (startIdx == -1) {
                    // The fallback is an English label with no space between its words, still
                    // followed by an ideographic-space colon.
                    startStr = "Expirationdate\u3000:\u3000";
                    startIdx = pdfText.IndexOf(startStr, 0);
                    if (startIdx == -1) {
                        return -1;
                    }
                }

                string returnStr = pdfText.Substring(startIdx + startStr.Length, Math.Min(10, pdfText.Length - startIdx - startStr.Length));
                DateTime validDate;
                string format = "yyyy/MM/dd";
                // Exact parsing needs a four-digit year and two-digit month and day separated by
                // slashes. A tail cut short by Math.Min, such as 6 characters, fails here and
                // yields -1.
                if (DateTime.TryParseExact(returnStr, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out validDate)) {
                    // Only the date parts are compared, so the expiry day itself still counts as
                    // valid.
                    if (DateTime.Now.Date > validDate.Date) {  // 유효기간 초과
                        return 0;
                    } else {
                        return 1;
                    }
                } else {
                    return -1;
                }
            }
        }
    }
}
