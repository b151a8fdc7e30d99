// Stand-in host for BrareNex: creates the COM class (with new, as there is no COM here) and calls BrareNex_IF
// the way a pharmacy program does. Run it in a scratch folder: the images are saved there as C:\test.png/.jpg/.bmp.
using System;

static class Program
{
    static void Main()
    {
        BrareNex.BrareNex_IF qr = new BrareNex.BrareNex();
        string text = "NCSS@20240105@HOSP‡11223344‡행복의원@PAT‡홍길동‡800101@PHARM‡행복약국‡02-123-4567‡55667788";

        foreach (string key in new[] { "QR", "NCSS" })
            foreach (string photo in new[] { "P", "J", "B" })
                Console.WriteLine("Made_Qrcode(" + key + ", " + photo + ") = " + qr.Made_Qrcode(text, key, photo));

        string scanned = BrareNex.BrareNex.Zip(text);
        Console.WriteLine("NCSS text = " + scanned);
        Console.WriteLine("Read_Qrcode(U001) = " + qr.Read_Qrcode(scanned, "U001"));
        Console.WriteLine("Read_Qrcode(U999) = " + qr.Read_Qrcode(scanned, "U999"));
    }
}
