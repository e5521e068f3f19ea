/*
 * Event arguments that carry one scanned barcode string, set in the constructor and readable only
 * through ScannedBarcode.
 */
using System;

namespace AlleRel.Views.Eargs
{
    public class EargsBarcodeScanned : EventArgs
    {
        private string scannedBarcode;
        public EargsBarcodeScanned(String  barcode)
        {
            scannedBarcode = barcode;
        }

        public String ScannedBarcode
        {
            get
            {
                return scannedBarcode;
            }
        }
    }
}
