/*
 * Runs every ICallClass operation once on the PDF path in args[0] and prints each result. The ref
 * integer is shared, so the second print shows the status left by verifyPdfSignature, not the sum
 * of 1 and 2.
 */
using System;
using melveTro;

namespace example
{
    class Program
    {
        static void Main(string[] args)
        {
            ICallClass security = new CallClassImp();
            int result = 0;
            security.Add(1, 2, ref result);
            Console.WriteLine(result);

            string ret = security.verifyPdfSignature(args[0], ref result);
            Console.WriteLine(result);
            Console.WriteLine(ret);
            Console.WriteLine(security.checkValidDate(args[0]));
            Console.WriteLine(security.extractTextFromPdf(args[0]));
            try {
                security.viewCertificate(args[0]);
            } catch (PlatformNotSupportedException ex) {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
