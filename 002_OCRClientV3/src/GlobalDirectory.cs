/*
 * Builds one PDF from every image in a temporary folder, through a single shared instance that
 * creates the jpg and pdf folders when it is first used. JPG2PDF reads the images in the order
 * Directory.GetFiles returns them and adds each one to an iTextSharp document. It puts large
 * landscape images on their own A3 page and scales all others to fit A4. The private PageType
 * field carries the size of the previous page from one image to the next, so A4 settings are
 * restored only after an A3 page. ClearJpgDirectory empties the image folder between runs.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;


namespace OCRClientV3
{
    class GlobalDirectory
    {
        private int PageType;

        /// <summary>
        /// Created eagerly with the class, so the constructor's folder checks run once and every
        /// caller shares the same paths and PageType.
        /// </summary>
        private static GlobalDirectory instance = new GlobalDirectory();

        public static GlobalDirectory GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both paths are set when the
        /// constructor tests them.
        /// </summary>
        public string jpgDirectory = AppDomain.CurrentDomain.BaseDirectory + "OCRClientV3Temp\\jpg\\";
        public string pdfDirectory = AppDomain.CurrentDomain.BaseDirectory + "OCRClientV3Temp\\pdf\\";


        private GlobalDirectory()
        {
            if (!Directory.Exists(jpgDirectory))
            {
                Directory.CreateDirectory(jpgDirectory);
            }

            if (!Directory.Exists(pdfDirectory))
            {
                Directory.CreateDirectory(pdfDirectory);
            }
        }

        public void ClearJpgDirectory()
        {
            // Only files are deleted; subfolders and their contents stay.
            string[] files = Directory.GetFiles(jpgDirectory);
            foreach (var file in files)
            {
                File.Delete(file);
            }

        }

        /* 将目录下的JPG文件合并为PDF
         */
        public void JPG2PDF(string pdf)
        {

            // Every file in the folder is used, whatever its extension, and the list is not
            // sorted.
            string[] files = Directory.GetFiles(jpgDirectory);
            List<String> jpgFiles = files.ToList<String>();
            if (jpgFiles.Count == 0)
            {
                return;
            }
            else
            {
                // The A4 pages keep 25-point margins; the A3 pages have none so a large scan fills
                // the sheet. Both go into one document, which switches page size between them.
                Document document = new Document(PageSize.A4, 25, 25, 25, 25);

                // FileMode.Create overwrites any existing file at the target path.
                using (FileStream fs = new FileStream(pdf, FileMode.Create, FileAccess.Write, FileShare.None))
                {

                    // The writer must be attached before Open so that the document's pages go to
                    // the stream.
                    PdfWriter.GetInstance(document, fs);
                    document.Open();

                    foreach (string jpg in jpgFiles)
                    {
                        using (var stream = new FileStream(jpg, FileMode.Open,
                                        FileAccess.Read, FileShare.ReadWrite))
                        {
                            var image = iTextSharp.text.Image.GetInstance(stream);

                            // Only images over 3000 on a side that are wider than tall go to A3,
                            // e.g. 4000x2500; a 2500x4000 scan takes the A4 path.
                            if (image.Height > 3000 || image.Width > 3000)
                            {
                                if (image.Height < image.Width)
                                {
                                    if (OCRClientV3_Global.bRorateNo == false)
                                    {
                                        // Rotation is given in radians, so this is a quarter turn
                                        // applied when the flag is false.
                                        image.Rotation = (float)((float)Math.PI / 2);
                                        image.Rotate();
                                    }
                                    //强制A3横向
                                    image.ScaleToFit(PageSize.A3.Width, PageSize.A3.Height);
                                    image.Alignment = iTextSharp.text.Image.MIDDLE_ALIGN | iTextSharp.text.Image.TEXTWRAP;//水平居中
                                    // A new page size takes effect on the next page, so NewPage
                                    // must follow SetPageSize and SetMargins.
                                    document.SetPageSize(PageSize.A3);
                                    document.SetMargins(0, 0, 0, 0);
                                    document.NewPage();
                                    document.Add(image);
                                    // PageType records which page size took the last image.
                                    PageType = 1;
                                    continue;
                                }
                            }


                            // Both branches fit the image into A4 less the 25-point margin on each
                            // side, e.g. 595x842 becomes 545x792; smaller images keep their size.
                            if (image.Height > (PageSize.A4.Height - 50))
                            {
                                //原有高度适当缩小保证A4显示需求
                                image.ScaleToFit(PageSize.A4.Width - 50, PageSize.A4.Height - 50);
                            }
                            else if (image.Width > PageSize.A4.Width - 50)
                            {
                                //原有高度适当缩小保证A4显示需求
                                image.ScaleToFit(PageSize.A4.Width - 50, PageSize.A4.Height - 50);
                            }
                            image.Alignment = iTextSharp.text.Image.MIDDLE_ALIGN | iTextSharp.text.Image.TEXTWRAP;//水平居中

                            // After an A4 image no new page is forced, so consecutive A4 images
                            // flow together and iText opens a page only when the next one does not
                            // fit.
                            if (PageType == 1)
                            {
                                document.SetPageSize(PageSize.A4);
                                document.SetMargins(25, 25, 25, 25);
                                document.NewPage();
                            }
                            document.Add(image);
                            PageType = 2;
                        }
                    }

                    // PageType is reset to 0 for the next call.
                    document.Close();
                    PageType = 0;
                }
            }
        }

    }
}
