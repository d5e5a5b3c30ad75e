/*
 * Builds three JPEGs of different sizes in the jpg directory, joins them with JPG2PDF, and checks
 * the result. CheckPDF is expected to return whether a file is a readable PDF and, for a good one,
 * to set the static page count and byte size. iTextSharp then reads the page heights back.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace OCRClientV3.Tests
{
    [Collection("server")]
    public class PdfTests
    {
        [Fact]
        public void CheckPdfReadsWhatJpg2PdfMade()
        {
            GlobalDirectory directory = GlobalDirectory.GetInstance();
            // Clears the directory so the PDF has only these three pages.
            directory.ClearJpgDirectory();
            // An ordinary page, a wide scan that goes to A3, and a tall one back on A4.
            int[][] sizes = { new[] { 400, 560 }, new[] { 3200, 2000 }, new[] { 1000, 1400 } };
            for (int i = 0; i < sizes.Length; i++)
            {
                using (Bitmap page = new Bitmap(sizes[i][0], sizes[i][1]))
                using (MemoryStream jpg = new MemoryStream())
                {
                    page.Save(jpg, ImageFormat.Jpeg);
                    // Five-digit zero padding keeps the files in page order by name.
                    File.WriteAllBytes(directory.jpgDirectory + i.ToString("D5") + ".jpg", jpg.ToArray());
                }
            }
            string pdf = directory.pdfDirectory + Guid.NewGuid().ToString("N") + ".pdf";
            directory.JPG2PDF(pdf);

            Assert.True(OCRClientV3_Global.CheckPDF(pdf));
            // iUploadPdfNum and iFileSizeByte are static side effects of the CheckPDF call above.
            Assert.Equal(3, OCRClientV3_Global.iUploadPdfNum);
            Assert.Equal(new FileInfo(pdf).Length, OCRClientV3_Global.iFileSizeByte);
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdf);
            // Page numbers are 1-based, so page 2 is the 3200×2000 scan and page 3 the 1000×1400
            // one.
            Assert.Equal(iTextSharp.text.PageSize.A3.Height, reader.GetPageSize(2).Height);
            Assert.Equal(iTextSharp.text.PageSize.A4.Height, reader.GetPageSize(3).Height);
            reader.Close();
        }

        [Fact]
        public void CheckPdfRejectsAFileThatIsNotAPdf()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not a pdf");
            Assert.False(OCRClientV3_Global.CheckPDF(path));
            // Text content and a path that doesn't exist must both give false, without throwing.
            Assert.False(OCRClientV3_Global.CheckPDF(path + ".missing"));
        }
    }
}
