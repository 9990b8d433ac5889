// Stand-in for SignaturePad.Forms.SignatureImageFormat (SignaturePad.Forms package).
namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        None,
        Png,
        Jpeg
    }
}
