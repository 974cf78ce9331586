/*
 * Lays out a list of label requests as a grid of barcode labels on A4 PDF pages and returns the
 * PDF in a memory stream. CreateMultipleBarcode picks sizes for a four-across or five-across
 * layout, walks pages, rows and columns, and passes each label's position to ViewBarcode.
 * ViewBarcode reads the label's Barcode, Title, Text and Line items from the same request and
 * draws the title, up to two text lines, the barcode bitmap, the code text and an optional frame.
 * It then saves the whole document into the shared stream. The fields hold the current column and
 * row offsets, which the caller updates between labels.
 */
using NetBarcode;
using GALREVAN.QRService.Models;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

namespace GALREVAN.QRService.Business
{
    public class BarcodeService : IBarcodeService
    {
        /// <summary>
        /// Static, so it is shared by every instance; the caller only ever sets it to 0 before
        /// passing it on.
        /// </summary>
        private static int yNumber;
        /// <summary>
        /// Left edge of the current column slot: it starts at 2 for each row and grows by
        /// widthDefault per slot.
        /// </summary>
        private int xSizeDefault { get; set; }
        /// <summary>
        /// Top edge of the current row: it starts at 2 on each page and grows by heightDefault per
        /// row.
        /// </summary>
        private int ySizeDefault { get; set; }

        public async Task<MemoryStream> CreateMultipleBarcode(List<BarcodeCreateRequestModel> models, int? itemOnRow, string folderPathFont)
        {
            // Only itemOnRow == 4 selects the four-across sizes; any other value, null included,
            // selects the five-across sizes, while the column loop still runs itemOnRow times.
            int width = itemOnRow == 4 ? 128 : 166;
            int height = itemOnRow == 4 ? 35 : 40;
            // Labels per page: 8 rows of 4 gives 32 and 5 rows of 5 gives 25.
            int pageItemNumber = itemOnRow == 4 ? 32 : 25;
            int colItemNumber = itemOnRow == 4 ? 8 : 5;
            float fontSize = itemOnRow == 4 ? 8 : 10;
            float fontSizeText = itemOnRow == 4 ? 12 : 13;
            // Row pitch and column pitch of one label slot on the page.
            int heightDefault = itemOnRow == 4 ? 90 : 135;
            int widthDefault = itemOnRow == 4 ? 127 : 164;
            // Extra inset added to the slot origin before drawing, so labels do not sit on the
            // slot edge.
            int moreMargin = itemOnRow == 4 ? 5 : 4;
            bool isShowCode = true;
            PdfDocument document = new PdfDocument();
            MemoryStream memoryStream = new MemoryStream();

            if (models != null && models.Any())
            {
                // Page count is the ceiling of models.Count / pageItemNumber, e.g. 33 labels at 32
                // per page gives 2 pages.
                int pageCount = models.Count / pageItemNumber;
                if (models.Count % pageItemNumber != 0)
                {
                    pageCount++;
                }

                int itemBarcode = 0;
                int lastcount = 0;
                // A null itemOnRow throws InvalidOperationException here whenever models is
                // non-empty.
                int totalitemBarcode = pageItemNumber / itemOnRow.Value;
                int itemEnd = 0;

                for (int i = 0; i < pageCount; i++)
                {
                    //Add a page to the document
                    PdfPage page = document.Pages.Add();
                    document.PageSettings.Size = PdfPageSize.A4;

                    // Each new page starts again at the top-left slot.
                    xSizeDefault = 2;
                    ySizeDefault = 2;
                    int ySize = 0;
                    totalitemBarcode = totalitemBarcode + lastcount + (pageItemNumber /
                        itemOnRow.Value);
                    yNumber = 0;
                    for (int z = 0; z < colItemNumber; z++)
                    {
                        int xSizeEnd = 0;
                        // ySize is the bottom edge of the current row: row z gets (z+1) *
                        // heightDefault, e.g. 180 for the second four-across row.
                        ySize += heightDefault;

                        for (int j = 0; j < itemOnRow; j++)
                        {
                            if (itemEnd < models.Count)
                            {
                                // xSizeEnd is the right edge of the label being placed, e.g. 381
                                // for the third label in a four-across row.
                                xSizeEnd += widthDefault;
                                // Every request needs a "Barcode" item; without one, currentModel
                                // is null and reading Value throws.
                                var currentModel = models[itemEnd].BarcodeItems.FirstOrDefault(x => x.Type == "Barcode");
                                if (!string.IsNullOrEmpty(currentModel.Value))
                                {
                                    // Example: the third label of the second four-across row gets
                                    // x = 2 + 2*127 + 5 = 261 and y = 2 + 90 + 5 = 97.
                                    ViewBarcode(currentModel, models, xSizeDefault + moreMargin, ySizeDefault + moreMargin, width,
                                      height, isShowCode, itemEnd, yNumber, document, page, memoryStream, folderPathFont, fontSize, fontSizeText, xSizeEnd, ySize, widthDefault, heightDefault);
                                }
                                // itemEnd indexes models across all pages and advances even when
                                // the barcode value is empty, which leaves that slot blank.
                                itemEnd++;
                            }
                            xSizeDefault += widthDefault;
                            yNumber = 0;
                        }
                        xSizeDefault = 2;
                        ySizeDefault += heightDefault;
                        yNumber = 0;
                    }
                    itemBarcode = pageItemNumber;
                    lastcount = pageItemNumber + itemBarcode;
                }
            }

            //Save and close the PDF document
            document.Close(true);
            // The stream holds what ViewBarcode last saved; it stays empty when no label had a
            // barcode value.
            return memoryStream;
        }
        /// <summary>
        /// Draws one label at (xSize, ySize) on the page, using models[index] for its extra items,
        /// and then writes the whole document into memoryStream.
        /// </summary>
        public void ViewBarcode(BarcodeItem modelTypeBarcode, List<BarcodeCreateRequestModel> models, int xSize, int ySize, int width, int height, bool isShowCode, int index, int yNumber,
            PdfDocument document, PdfPage page, MemoryStream memoryStream, string folderPathFont, float fontSize, float fontSizeText, int xSizeEnd, int ySizeEnd, int widthDefault, int heightDefault)
        {
            //Create a new instance of the PdfStringFormat class
            PdfStringFormat format1 = new PdfStringFormat();

            NetBarcode.Type barcodeType = NetBarcode.Type.Code128B;

            var dic = modelTypeBarcode.Config;

            // Only the exact string "false" hides the code text; any other value leaves it shown.
            if (dic.ContainsKey("isShowCode"))
            {
                object valueShowText = "true";
                dic.TryGetValue("isShowCode", out valueShowText);

                if (valueShowText.ToString() == "false")
                {
                    isShowCode = false;
                }
            }

            // Only "EAN13" switches the symbology; any other value keeps Code128B.
            if (dic.ContainsKey("barcodeType"))
            {
                object barcodeTypeObject = "128";
                dic.TryGetValue("barcodeType", out barcodeTypeObject);

                if (barcodeTypeObject.ToString() == "EAN13")
                {
                    barcodeType = NetBarcode.Type.EAN13;
                }
            }

            PdfGraphics graphics1 = page.Graphics;

            /// to get input stream from disk file
            using Stream fontStreamDownload = File.OpenRead(Path.Combine(folderPathFont, "Unicode/arial.ttf"));

            // The font file is opened again for every label and disposed when this method returns.
            PdfFont pdfFontMain = new PdfTrueTypeFont(fontStreamDownload, fontSize, PdfFontStyle.Bold);
            PdfBrush pdfBrush = PdfBrushes.Black;

            BarcodeItem? titleTag = models[index].BarcodeItems.FirstOrDefault(x => x.Type == "Title");
            if (titleTag != null)
            {
                if (titleTag.Config.ContainsKey("fontSize"))
                {
                    object fontSizeObject = "12";
                    titleTag.Config.TryGetValue("fontSize", out fontSizeObject);
                    pdfFontMain = new PdfTrueTypeFont(fontStreamDownload, float.Parse(fontSizeObject.ToString()), PdfFontStyle.Bold);
                }

                if (titleTag.Config.ContainsKey("fontColor"))
                {
                    object fontColorObject = "black";
                    titleTag.Config.TryGetValue("fontColor", out fontColorObject);

                    if (fontColorObject.ToString() == "red")
                    {
                        pdfBrush = PdfBrushes.Red;
                    }
                }

                SizeF size = pdfFontMain.MeasureString(titleTag.Value, format1);
                // Centres the title within widthDefault: with a width of 127 and text 60 wide it
                // starts at xSize - 3 + 33.
                var startRect = xSize - 3 + (widthDefault - Convert.ToInt32(size.Width)) / 2;

                if (titleTag.Config.ContainsKey("textAlign"))
                {
                    object textAlignObject = "center";
                    titleTag.Config.TryGetValue("textAlign", out textAlignObject);

                    if (textAlignObject.ToString() == "left")
                    {
                        // Left alignment uses a fixed 10-point indent instead of the centring
                        // offset.
                        startRect = xSize + 10;
                    }
                }

                graphics1.DrawString(titleTag.Value, pdfFontMain, pdfBrush, new PointF(startRect, ySize + 6));
            }

            int margin = 0;
            int marginRight = 0;

            BarcodeItem? text2Up = models[index].BarcodeItems.FirstOrDefault(x => x.Type == "Text" && x.Index == 2);
            // The font and brush are reset before each text line, so a size or colour set for an
            // earlier line does not carry over.
            pdfFontMain = new PdfTrueTypeFont(fontStreamDownload, fontSizeText, PdfFontStyle.Bold);
            pdfBrush = PdfBrushes.Black;
            if (text2Up != null)
            {
                // Each text line drawn pushes the code text down (margin) and the barcode image
                // down (marginRight).
                margin += 25;
                marginRight += 15;

                if (text2Up.Config.ContainsKey("fontSize"))
                {
                    object fontSizeObject = "12";
                    text2Up.Config.TryGetValue("fontSize", out fontSizeObject);
                    pdfFontMain = new PdfTrueTypeFont(fontStreamDownload, float.Parse(fontSizeObject.ToString()), PdfFontStyle.Bold);
                }

                if (text2Up.Config.ContainsKey("fontColor"))
                {
                    object fontColorObject = "black";
                    text2Up.Config.TryGetValue("fontColor", out fontColorObject);

                    if (fontColorObject.ToString() == "red")
                    {
                        pdfBrush = PdfBrushes.Red;
                    }
                }

                // The measured width uses the font chosen for this line, so the centring honours a
                // custom fontSize.
                SizeF size = pdfFontMain.MeasureString(text2Up.Value, format1);
                var startRect = xSize + (widthDefault - Convert.ToInt32(size.Width)) / 2;

                if (text2Up.Config.ContainsKey("textAlign"))
                {
                    object textAlignObject = "center";
                    text2Up.Config.TryGetValue("textAlign", out textAlignObject);

                    if (textAlignObject.ToString() == "left")
                    {
                        startRect = xSize + 10;
                    }
                }

                graphics1.DrawString(text2Up.Value, pdfFontMain, pdfBrush, new PointF(startRect, ySize + 26));
            }


            BarcodeItem? text3Up = models[index].BarcodeItems.FirstOrDefault(x => x.Type == "Text" && x.Index == 3);
            pdfFontMain = new PdfTrueTypeFont(fontStreamDownload, fontSizeText, PdfFontStyle.Bold);
            pdfBrush = PdfBrushes.Black;
            if (text3Up != null)
            {
                margin += 10;
                marginRight += 15;

                if (text3Up.Config.ContainsKey("fontSize"))
                {
                    object fontSizeObject = "12";
                    text3Up.Config.TryGetValue("fontSize", out fontSizeObject);
                    pdfFontMain = new PdfTrueTypeFont(fontStreamDownload, float.Parse(fontSizeObject.ToString()), PdfFontStyle.Bold);
                }

                if (text3Up.Config.ContainsKey("fontColor"))
                {
                    object fontColorObject = "black";
                    text3Up.Config.TryGetValue("fontColor", out fontColorObject);

                    if (fontColorObject.ToString() == "red")
                    {
                        pdfBrush = PdfBrushes.Red;
                    }
                }

                SizeF size = pdfFontMain.MeasureString(text3Up.Value, format1);
                var startRect = xSize + (widthDefault - Convert.ToInt32(size.Width)) / 2;

                if (text3Up.Config.ContainsKey("textAlign"))
                {
                    object textAlignObject = "center";
                    text3Up.Config.TryGetValue("textAlign", out textAlignObject);

                    if (textAlignObject.ToString() == "left")
                    {
                        startRect = xSize + 10;
                    }
                }

                // The third line sits 15 below the second line, matching the 15 added to
                // marginRight.
                graphics1.DrawString(text3Up.Value, pdfFontMain, pdfBrush, new PointF(startRect, ySize + 41));
            }

            //image draw
            PdfBitmap image1 = new PdfBitmap(new MemoryStream(new Barcode(modelTypeBarcode.Value, barcodeType, false, 225, 100).GetByteArray()));


            // Only used for its Bottom, which is ySize + height.
            RectangleF rectangle = new RectangleF(xSize, ySize, width, height);
            // With both text lines present the image starts at ySize + 60; with neither, at ySize
            // + 30.
            graphics1.DrawImage(image1, xSize - 4, ySize + 30 + marginRight, width, height);

            int moreDown = 0;
            pdfFontMain = new PdfTrueTypeFont(fontStreamDownload, fontSizeText, PdfFontStyle.Bold);
            if (isShowCode)
            {
                SizeF textSize = pdfFontMain.MeasureString(modelTypeBarcode.Value, format1);
                var textRect = xSize - 4 + (widthDefault - Convert.ToInt32(textSize.Width)) / 2;
                // Back to the default brush, so a red third line does not make the code red.
                pdfBrush = PdfBrushes.Black;
                // Example for four-across with both text lines: ySize + 35 + 32 + 35 = ySize +
                // 102.
                graphics1.DrawString(modelTypeBarcode.Value, pdfFontMain, pdfBrush, new PointF(textRect, rectangle.Bottom + 32 + margin));
                // Showing the code moves the frame's lower edge down by 10.
                moreDown = 10;
            }

            BarcodeItem? lineConfig = models[index].BarcodeItems.FirstOrDefault(x => x.Type == "Line");
            int lineSize = 2;
            Color lineColor = Color.Black;
            // The frame is drawn only when the request has a "Line" item; lineSize must parse as
            // an integer.
            if (lineConfig != null)
            {
                if (lineConfig.Config.ContainsKey("lineSize"))
                {
                    object lineSizeObject = "2";
                    lineConfig.Config.TryGetValue("lineSize", out lineSizeObject);

                    lineSize = int.Parse(lineSizeObject.ToString());
                }

                if (lineConfig.Config.ContainsKey("lineColor"))
                {
                    object lineColorObject = "black";
                    lineConfig.Config.TryGetValue("lineColor", out lineColorObject);

                    if (lineColorObject.ToString() == "red")
                    {
                        lineColor = Color.Red;
                    }
                }

                PdfPen pen1 = new PdfPen(lineColor, lineSize);
                // Left, top and right sides, the bottom edge, and a rule 24 below the top under
                // the title; with the code shown the bottom sits at ySizeEnd.
                graphics1.DrawLine(pen1, xSize, ySize, xSize, (ySizeEnd - 10) + moreDown);
                graphics1.DrawLine(pen1, xSize, ySize, xSizeEnd, ySize);
                graphics1.DrawLine(pen1, xSizeEnd, ySize, xSizeEnd, (ySizeEnd - 10) + moreDown);
                graphics1.DrawLine(pen1, xSize, (ySizeEnd - 10) + moreDown + yNumber, xSizeEnd,
                    (ySizeEnd - 10) + moreDown);
                graphics1.DrawLine(pen1, xSize, ySize + 24, xSizeEnd, ySize + 24);
            }


            // Save the document to the stream, in place of what the previous label saved there.
            memoryStream.SetLength(0);
            document.Save(memoryStream);
        }
    }
}
