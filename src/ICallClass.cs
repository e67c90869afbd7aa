/*
 * Declares the methods CallClassImp implements, and the Guid attribute gives this interface a
 * fixed identifier for COM interop.
 */
using System;
using System.Runtime.InteropServices;

namespace melveTro
{
    [Guid("D41B6D8B-3E8B-42C3-841E-567D4842C312")]
    public interface ICallClass 
    {
        void Add(int a, int b, ref int outResult);
        void viewCertificate(string pdfFile);
        string verifyPdfSignature(string pdfFile, ref int outResult);
        string extractTextFromPdf(string pdfFile);

        int checkValidDate(string pdfFile);
    }
}
