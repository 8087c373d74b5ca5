/*
 * Lists the DWG output formats as numbered enum values, with zero meaning no conversion.
 */
namespace AceTransmit {
    [System.Runtime.InteropServices.TypeIdentifier("2303C1B4-CF88-4A05-B7CC-9C73A1AEFB3E", "AceTransmit.SaveDwgFormat")]
    public enum SaveDwgFormat {
        eNoConversion = 0,
        eAutoCADR18 = 1,
        eAutoCAD2000 = 2,
        eAutoCAD14 = 3,
        eAutoCADR21 = 4,
        eAutoCADR24 = 5,
        eAutoCADR27 = 6,
        eAutoCADR32 = 7
    }
}
