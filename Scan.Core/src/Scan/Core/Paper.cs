/*
 * Matches a set of scanned answer-sheet images against page templates and fills a Result. Each
 * image is turned upright and aligned to its template's location points. It is then sampled region
 * by region to read the A/B sheet type, the candidate number, an absence mark and the marked
 * options. Distinguish tries the pages keyed "A" first and can retry with the "B" pages on the
 * same image array, which the first attempt has already rotated and aligned in place. Image i is
 * always paired with template page i, and replaced images are disposed as they are swapped out.
 * The All… methods gather questions across pages for one sheet type, and Clone copies the paper
 * through a JSON round trip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;
using Newtonsoft.Json;
using Scan.Core.Control;
using Scan.Model;
using Image = Emgu.CV.Image<Emgu.CV.Structure.Gray, byte>;

namespace Scan.Core
{
    /// <summary>
    /// Paper（试卷）
    /// </summary>
    public class Paper
    {
        /// <summary>
        /// Page templates keyed by name. The first letter of the key ("A" or "B") decides which
        /// template set a page belongs to.
        /// </summary>
        private readonly Dictionary<string, Page> pages = new Dictionary<string, Page>();
        public Dictionary<string, Page> Pages
        {
            get
            {
                return pages;
            }
        }

        /// <summary>
        /// Sets the display state of each page's graphs by type. Location images are hidden but
        /// enabled, and location points are shown and enabled. Subjects and lines are hidden, and
        /// objects are disabled; other graph types are left untouched.
        /// </summary>
        public void Visible()
        {
            foreach (var page in Pages.Values)
            {
                foreach (var item in page.Graphs.GetGraphsByType("LocationImage"))
                {
                    item.Visible = false;
                    item.Enable = true;
                }
                foreach (var item in page.Graphs.GetGraphsByType("LocationPoint"))
                {
                    item.Visible = true;
                    item.Enable = true;
                }
                foreach (var item in page.Graphs.GetGraphsByType("Subject"))
                {
                    item.Visible = false;
                }
                foreach (var item in page.Graphs.GetGraphsByType("Line")) {
                    item.Visible = false;
                }
                foreach (var item in page.Graphs.GetGraphsByType("Object"))
                {
                    item.Enable = false;
                }
            }
        }

        /// <summary>
        /// 扫描长度
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// 扫描页数
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Pages whose key starts with "A", in the dictionary's enumeration order. It is rebuilt on
        /// each read and is kept out of JSON so that Clone does not serialize the pages twice.
        /// </summary>
        [JsonIgnore]
        public List<Page> TemplateA
        {
            get
            {
                return pages.Where(x => x.Key.StartsWith("A")).ToDictionary(k => k.Key, v => v.Value).Values.ToList();
            }
        }
        /// <summary>
        /// Pages whose key starts with "B", built the same way as TemplateA.
        /// </summary>
        [JsonIgnore]
        public List<Page> TemplateB
        {
            get
            {
                return pages.Where(x => x.Key.StartsWith("B")).ToDictionary(k => k.Key, v => v.Value).Values.ToList();
            }
        }

        /// <summary>
        /// A result with Flag 0 or -6 is final, so a candidate-number problem (-6) never triggers
        /// the B retry. Only Flag -9 on a paper with Count &gt; 1 switches to the B pages. Any
        /// other flag, and -9 on a single-page paper, is returned from the A attempt. Because src
        /// is passed by ref and its entries are replaced in place, the B attempt starts from images
        /// already rotated and aligned by the A attempt.
        /// </summary>
        public Result Distinguish(ref Image[] src, Parameter parameter)
        {
            Result result = DistinguishTry(ref src, TemplateA, parameter);
            if (result.Flag == 0 || result.Flag == -6)
            {
                return result;
            }
            if (Count > 1 && result.Flag == -9)
            {
                result = DistinguishTry(ref src, TemplateB, parameter);
            }
            return result;
        }

        /// <summary>
        /// 识别
        /// </summary>
        /// <param name="src">图片数组</param>
        /// <param name="template">模版</param>
        /// <param name="parameter">参数</param>
        private Result DistinguishTry(ref Image[] src, IList<Page> template, Parameter parameter)
        {
            // Images points at the same array that is edited in place, so later replacements of
            // src[i] are visible through result.Images.
            Result result = new Result
            {
                AB = "A",
                Flag = 0,
                ResultMsg = "完成",
                Images = src,
                Loss = false
            };

            //  旋转
            Rotate90(ref src, template, parameter);

            //  方向
            Graph tagImage = GetTagImage(template);
            // Orientation is corrected only when the first template page has a tag image and
            // Length is below 3. The tag's outer frame is looked up in the first page's graphs
            // through the tag's ParentKey.
            if (tagImage != null && Length < 3)
            {
                Graph tagImageOut = template[0].Graphs[tagImage.ParentKey];
                CorrectOrder(ref src, ref result, tagImage, tagImageOut, parameter);
                if (result.Flag != 0)
                {
                    return result;
                }
            }

            // Resets the state left by CorrectOrder, whose success messages are not meant to reach
            // the caller.
            result.Flag = 0;
            result.ResultMsg = "完成";


            // Threshold that every sampled score is compared with. For example, RegRatio 0.4 gives
            // Convert.ToInt32(102.0) = 102. Scores at or above it count as marked in most checks,
            // but the A/B comparisons below use strict > and <.
            int maxValue = Convert.ToInt32(255 * parameter.RegRatio);

            // Reads template.Count images, so src needs at least that many entries. Rotate90 has
            // already required the template to have at least as many pages as there are images.
            for (int i = 0; i < template.Count; i++)
            {
                Page page = template[i];
                Image img = src[i];
                Dictionary<int, Question> objectQuestions = page.ObjectQuestion();
                Dictionary<int, Question> subjectQuestions = page.SubjectQuestion();
                Dictionary<int, Question> chooseQuestion = page.ChooseQuestion();
                if (page.LocationEffective)
                {
                    // One frame per location point. A point with no ParentKey, or a null point,
                    // leaves a null frame in the same slot.
                    Graph[] locationFrames = new Graph[page.Location.Length];
                    for (int j = 0; j < page.Location.Length; j++)
                    {
                        if (page.Location[j] != null)
                        {
                            if (page.Location[j].ParentKey != null)
                            {
                                locationFrames[j] = page.Graphs[page.Location[j].ParentKey];   //  定位点外框
                            }
                        }
                    }

                    // Location takes img by ref; on success the image left in img replaces src[i]
                    // after the old entry is disposed. The returned message has the form
                    // "code:text", and a code of "0" means success.
                    string message = ImageProcessing.Location(ref img, page.Location, page.Size
                        , Convert.ToSingle(parameter.PaperSizeZoomRatio)
                        , Convert.ToSingle(parameter.PointSearchMinSquareRatio)
                        , Convert.ToSingle(parameter.PointSearchMaxSquareRatio)
                        , Convert.ToSingle(parameter.PicLocateMinMatch)
                        , parameter.PointLocateMinGray
                        , locationFrames
                        );
                    // On failure, the number before the first colon becomes Flag, and the page
                    // number (1-based) is put in front of the text. For example, "-3:xyz" on the
                    // second page gives Flag -3.
                    if (!message.StartsWith("0"))
                    {
                        result.Flag = Convert.ToInt32(message.Split(':')[0]);
                        result.ResultMsg = "在第" + (i + 1) + "页，" + message.Split(':')[1];
                        return result;
                    }
                    src[i].Dispose();
                    src[i] = img;
                }

                if (page.IsAB)  //  AB卷
                {
                    if (page.AB[0] != null && page.AB[1] != null)
                    {
                        // Both A and B mark regions exist, so each is scored. For example, with
                        // maxValue 102, A = 150 and B = 30 selects "A". When both exceed 102, the
                        // result is -8.
                        int A = ImageProcessing.Compute(img, page.AB[0].Rectangle);
                        int B = ImageProcessing.Compute(img, page.AB[1].Rectangle);
                        if (A > maxValue && B < maxValue)
                        {
                            result.AB = "A";
                        }
                        else if (A > maxValue && B > maxValue)
                        {
                            result.Flag = -8;
                            result.ResultMsg = "AB卡识别异常";
                            return result;
                        }
                        else
                        {
                            // Reached when A does not exceed maxValue, or exceeds it while B
                            // equals it exactly. On a one-page paper, B decides: B above maxValue
                            // gives "B", otherwise "A".
                            if (Count == 1)
                            {
                                result.AB = B > maxValue ? "B" : "A";
                            }
                            else
                            {
                                // On a multi-page paper, a page named "A…" asks for the B retry
                                // (-9). On the B retry, B must exceed maxValue or the sheet is
                                // rejected with -8.
                                if (page.Name.StartsWith("A"))
                                {
                                    result.Flag = -9;
                                    result.ResultMsg = "切换B卡识别";
                                    return result;
                                }
                                else if (B <= maxValue)
                                {
                                    result.Flag = -8;
                                    result.ResultMsg = "AB卡识别异常";
                                    return result;
                                }
                                else
                                {
                                    result.AB = "B";
                                }
                            }
                        }

                    }
                    else if (page.AImage != null || page.BImage != null)
                    {
                        // AImage is preferred when both are set. The search frame is the mark's
                        // rectangle grown by 50 on each side, so it is 100 wider and 100 taller.
                        Graph abImage = page.AImage ?? page.BImage;
                        Graph abImageFrame = new Graph();
                        var rectangle = abImage.RectangleF;
                        rectangle.Inflate(50, 50);
                        abImageFrame.RectangleF = rectangle;
                        double rotate;
                        PointF point = ImageProcessing.FinderImage(img
                            , abImage
                            , abImageFrame
                            , abImageFrame.Rectangle
                            , Convert.ToSingle(parameter.ABMinMatch)
                            , parameter.PointLocateMinGray
                            , out rotate
                        );
                        if (point.IsEmpty && abImage.Text == "A")
                        {//  A卷查找不到AB卷标记,或A卷AB卷标记重叠
                            result.Flag = -9;
                            result.ResultMsg = "切换B卡识别";
                            return result;
                        }
                        else if (point.IsEmpty)
                        {
                            result.Flag = -8;
                            result.ResultMsg = "AB卡识别异常";
                            return result;
                        }
                        else
                        {
                            // The sheet type is taken from the found mark's Text.
                            result.AB = abImage.Text;
                        }
                    }
                }

                if (page.CodeImage != null)
                {
                    // Crops the barcode region into its own Mat, which is disposed once the
                    // barcode has been decoded.
                    Mat mat = new Mat(img.Mat, page.CodeImage.Rectangle);
                    string data = BarcodeReader.Read(mat.Bitmap);
                    mat.Dispose();

                    if (data == null)
                    {
                        // A missing barcode does not end the run. Flag -6 stays set unless the
                        // filled-in number grid below reads cleanly and overwrites it.
                        result.Code = "#";
                        result.Flag = -6;
                        result.ResultMsg = "考号异常";
                    }
                    else
                    {
                        result.Code = data.Trim();
                    }
                }

                if (page.CodeLength > 0)
                {
                    // The number grid is read only when a CodeLength is set and either the barcode
                    // failed or the page has no barcode region.
                    if (result.Flag == -6 || page.CodeImage == null)
                    {
                        Dictionary<int, Question> numbers = page.Numbers();
                        string code = "";
                        bool flag = false;
                        foreach (Question number in numbers.Values)
                        {
                            foreach (string item in number.Rect.Keys)
                            {
                                // In this grid, red marks an option left empty and blue marks one
                                // that is filled, which is the opposite of the objective-question
                                // colours.
                                Graph rect = number.Rect[item];
                                rect.Color = Color.Red;
                                int numVal = ImageProcessing.Compute(src[i], Rectangle.Inflate(rect.Rectangle, parameter.BoardWidthOffset, parameter.BoardHeightOffset));
                                if (numVal >= maxValue)
                                {
                                    rect.Color = Color.Blue;
                                    number.OptionResult.Add(item, numVal);
                                }
                            }
                            if (number.OptionResult.Count > 0)
                            {
                                // Drops filled options that score more than SingleMaxDiff below
                                // the strongest one. For example, scores 200 and 150 with
                                // SingleMaxDiff 30 give a cutoff of 170, so 150 is dropped.
                                var max = number.OptionResult.Values.Max();
                                foreach (var item in number.OptionResult.Where(x => x.Value < (max - parameter.SingleMaxDiff)).ToArray())
                                {  //  与最大值差异太大,舍弃
                                    number.OptionResult.Remove(item.Key);
                                    number.Rect[item.Key].Color = Color.Red;
                                }
                            }
                            // Each digit adds one character to the code: "#" when no option is
                            // left, ">" when several are, otherwise the question's Result.
                            if (number.OptionResult.Count == 0)
                            {
                                code += "#";
                                flag = true;
                            }
                            else if (number.OptionResult.Count > 1)
                            {
                                code += ">";
                                flag = true;
                            }
                            else
                            {
                                code += number.Result;
                            }
                        }
                        // An empty code leaves any barcode value or "#" already in result.Code
                        // unchanged.
                        if (code.Length > 0)
                        {
                            result.Code = code;
                        }
                        // A clean read sets Flag back to 0 with an empty message. This replaces a
                        // -6 left by a failed barcode.
                        if (flag)
                        {
                            result.Flag = -6;
                            result.ResultMsg = "考号异常";
                        }
                        else
                        {
                            result.Flag = 0;
                            result.ResultMsg = "";
                        }

                    }
                }

                if (page.Loss != null)
                {
                    // A filled absence region ends the run with Flag -38. Question scoring is
                    // skipped for this page and for every later page.
                    bool loss = ImageProcessing.Compute(img, page.Loss.Rectangle) >= maxValue;
                    if (loss)
                    {
                        result.Loss = loss;
                        result.Flag = -38;
                        result.ResultMsg = "缺考试卷";
                        return result;
                    }
                }
                if (objectQuestions.Count > 0)
                {
                    foreach (Question question in objectQuestions.Values)
                    {
                        foreach (string item in question.Rect.Keys)
                        {
                            Graph rect = question.Rect[item];
                            // Options start blue and turn red when their score reaches maxValue.
                            // Each marked option is recorded with its score in OptionResult.
                            rect.Color = Color.Blue;
                            int ansVal = ImageProcessing.Compute(img, Rectangle.Inflate(rect.Rectangle, parameter.BoardWidthOffset, parameter.BoardHeightOffset));
                            if (ansVal >= maxValue)
                            {
                                rect.Color = Color.Red;
                                question.OptionResult.Add(item, ansVal);
                            }
                        }
                        // Trimming is skipped when the question's Result is "#".
                        if (question.Result == "#") continue;
                        var max = question.OptionResult.Values.Max();
                        // Options far below the best score are dropped. When DanDuoXuan is 0 the
                        // allowed gap is SingleMaxDiff, otherwise MultiMaxDiff.
                        foreach (var item in (question.DanDuoXuan == 0 ? question.OptionResult.Where(x => x.Value < (max - parameter.SingleMaxDiff)).ToArray()
                                    : question.OptionResult.Where(x => x.Value < (max - parameter.MultiMaxDiff)).ToArray()))
                        {//  与最大值差异太大,舍弃
                            question.OptionResult.Remove(item.Key);
                            question.Rect[item.Key].Color = Color.Blue;
                        }
                    }
                }
                if (chooseQuestion.Count > 0)
                {
                    foreach (Question question in chooseQuestion.Values)
                    {
                        foreach (string item in question.Rect.Keys)
                        {
                            Graph rect = question.Rect[item];
                            int ansVal = ImageProcessing.Compute(img, Rectangle.Inflate(rect.Rectangle, parameter.BoardWidthOffset, parameter.BoardHeightOffset));
                            if (ansVal >= maxValue)
                            {
                                rect.Color = Color.Red;
                                question.OptionResult.Add(item, ansVal);
                            }
                        }

                        // A choose question always ends with exactly one option, stored with value
                        // 0. With nothing marked, the first option in Rect is taken.
                        if (question.OptionResult.Count == 0)
                        {
                            question.OptionResult.Clear();
                            question.OptionResult.Add(question.Rect.ElementAt(0).Key, 0);
                        }
                        else if (question.OptionResult.Count > 1)
                        {
                            // With several options marked, the first option holding the highest
                            // score is kept. For example, scores {x: 180, y: 210} keep y.
                            int questionMaxValue = question.OptionResult.Values.Max();
                            KeyValuePair<string, int> first = question.OptionResult.First(x => x.Value == questionMaxValue);
                            question.OptionResult.Clear();
                            question.OptionResult.Add(first.Key, 0);
                            question.Rect.ElementAt(0).Value.Color = Color.Red;
                        }
                    }
                }

                //  参考https://stackoverflow.com/questions/9024482/linq-dictionary-union
                result.ObjectQuestion = result.ObjectQuestion.Union(objectQuestions).ToDictionary(k => k.Key, v => v.Value);
                // A subjective question already collected from an earlier page gets this page's
                // answer blocks added to its Rect, so one question can span pages.
                foreach (KeyValuePair<int, Question> item in subjectQuestions)
                {
                    if (result.SubjectQuestion.ContainsKey(item.Key))
                    {
                        //  参考https://stackoverflow.com/questions/9024482/linq-dictionary-union
                        result.SubjectQuestion[item.Key].Rect = result.SubjectQuestion[item.Key].Rect.Union(item.Value.Rect).ToDictionary(k => k.Key, v => v.Value);
                    }
                    else
                    {
                        result.SubjectQuestion.Add(item.Key, item.Value);
                    }
                }
                //  参考https://stackoverflow.com/questions/9024482/linq-dictionary-union
                result.ChooseQuestion = result.ChooseQuestion.Union(chooseQuestion).ToDictionary(k => k.Key, v => v.Value);
            }


            // Reached with Flag 0, or with -6 from a failed candidate number. It carries the
            // merged questions from all pages.
            return result;
        }

        /// <summary>
        /// 获取全部客观题答案,用于教师可直接录入客观题
        /// </summary>
        /// <param name="ab">A/B</param>
        public Dictionary<int, Question> AllObjectiveQuestion(string ab)
        {
            // Selects pages by their Name, not by their dictionary key, and merges their objective
            // questions. The result is built in ascending question number order. Union compares
            // whole key/value pairs, so one question number carrying different Question objects on
            // two pages makes ToDictionary throw.
            Dictionary<int, Question> temp = new Dictionary<int, Question>();
            return pages.Values.Where(x => x.Name.StartsWith(ab)).ToArray()
                 .Select(t => t.ObjectQuestion())
                 .Aggregate(temp, (current, question) => current.Union(question).ToDictionary(k => k.Key, v => v.Value))
                 .OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
        }

        /// <summary>
        /// 获取全部主观题给图像对象
        /// </summary>
        /// <param name="ab">A/B</param>
        public Dictionary<int, Question> AllSubjectQuestion(string ab)
        {
            // Collects every subjective graph with a positive Property.Index from the matching
            // pages.
            var subjects = pages.Values.Where(x => x.Name.StartsWith(ab)).ToArray()
                                .SelectMany(page => page.Subjective.Where(x => x.Property.Index > 0));
            Dictionary<int, Question> temp = new Dictionary<int, Question>();
            foreach (Graph item in subjects.ToArray())
            {
                // Graphs that share an Index form one Question, with each graph stored under its
                // BlockIndex as a string. A repeated BlockIndex for the same Index makes
                // Dictionary.Add throw.
                if (!temp.Keys.Contains(item.Property.Index))
                {
                    Question question = new Question
                    {
                        Index = item.Property.Index,
                        Name = item.Property.Name,
                        ChooseIndex = item.Property.ChooseIndex
                    };
                    question.Rect.Add(item.Property.BlockIndex.ToString(), item);
                    temp.Add(item.Property.Index, question);
                }
                else
                {
                    temp[item.Property.Index].Rect.Add(item.Property.BlockIndex.ToString(), item);
                }
            }

            // Questions are returned in ascending Index order.
            return temp.OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
        }

        /// <summary>
        /// 获取全部选做题答案,用于教师可直接录入客观题
        /// </summary>
        /// <param name="ab">A/B</param>
        public Dictionary<int, Question> AllChooseQuestion(string ab)
        {
            // Same merge as AllObjectiveQuestion, applied to choose questions.
            Dictionary<int, Question> temp = new Dictionary<int, Question>();
            return pages.Values.Where(x => x.Name.StartsWith(ab)).ToArray()
                 .Select(t => t.ChooseQuestion())
                 .Aggregate(temp, (current, question) => current.Union(question).ToDictionary(k => k.Key, v => v.Value))
                 .OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
        }

        /// <summary>
        /// Deep copy made by serializing and deserializing with Json.NET. The JsonIgnore'd template
        /// views are skipped, and the copy shares no deserialized objects with this instance.
        /// </summary>
        public Paper Clone()
        {
            return JsonConvert.DeserializeObject<Paper>(JsonConvert.SerializeObject(this));
        }

        #region helper

        /// <summary>
        /// 纠正识别顺序
        /// </summary>
        private void CorrectOrder(ref Image[] src, ref Result result, Graph tagImage, Graph tagImageOut, Parameter parameter)
        {
            // Images are taken as front and back pairs; with an odd number, the last image is
            // taken alone, as a single page is. The first pair that fails ends the loop.
            for (int i = 0; i < src.Length && result.Flag == 0; i += 2)
            {
                // With an odd number of images, the last one has no partner and backSrc is null.
                Image frontSrc = src[i];
                Image backSrc = i + 1 < src.Length ? src[i + 1] : null;

                // frontSrc and backSrc are passed by ref, so rotated or swapped images come back
                // through them.
                TryCorrectOrder(ref frontSrc, ref backSrc, ref result, tagImage, tagImageOut, parameter);

                // A failed pair keeps its original images, and its Flag is the one that reaches
                // DistinguishTry.
                if (result.Flag == 0)
                {
                    // Writes the corrected images back into the array only after the pair has
                    // succeeded.
                    src[i] = frontSrc;
                    if (backSrc != null)
                    {
                        src[i + 1] = backSrc;
                    }
                }
            }
        }
        /// <summary>
        /// 纠正识别顺序
        /// </summary>
        private void TryCorrectOrder(ref Image frontSrc, ref Image backSrc, ref Result result, Graph tagImage, Graph tagImageOut, Parameter parameter)
        {
            // Flag 0 means the front already shows the tag upright. Flag 1 means the front had to
            // be turned 180°. Flag -98 means the tag was found in neither orientation.
            TryRotate180FlipNoneRead(ref frontSrc, ref result, tagImage, tagImageOut, parameter);

            if (result.Flag == 0)
            {
                return;
            }
            else if (result.Flag == 1 && backSrc != null)
            {
                // When the front was upside down, its back is assumed to be upside down too. The
                // back is turned 180° without searching it.
                Bitmap bmp = backSrc.Bitmap;
                bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                Image imgRotateBmp = new Image(bmp);
                bmp.Dispose();
                backSrc.Dispose();
                backSrc = imgRotateBmp;
                result.Flag = 0;
                result.ResultMsg = "旋转成功";
            }
            else if (result.Flag == 1)
            {   //  单页试卷没有背面,正面旋转后即完成
                result.Flag = 0;
                result.ResultMsg = "旋转成功";
            }
            else if (result.Flag == -98 && backSrc != null)
            {//  表示背面不是方向标识。
                // The front has no tag, so the back is searched in its place. If the back
                // succeeds, the two sides swap roles.
                TryRotate180FlipNoneRead(ref backSrc, ref result, tagImage, tagImageOut, parameter);

                if (result.Flag == 0)
                {  //  背面方向定位点正向
                    // The back already shows the tag upright, so the two images simply trade
                    // places. Each one is cloned before its original is disposed.
                    Image tempImg = backSrc.Clone();
                    backSrc.Dispose();
                    Image temp2Img = frontSrc.Clone();
                    frontSrc.Dispose();
                    backSrc = temp2Img;
                    frontSrc = tempImg;
                }
                else if (result.Flag == 1)
                {   //  背面方向定位点反向(正面有方向定位点)
                    // The back was the upside-down tag side, and TryRotate180FlipNoneRead has
                    // already turned it. It becomes the front, and the old front is turned 180° to
                    // become the back.
                    Image tempImg = backSrc.Clone();
                    backSrc.Dispose();

                    Bitmap bmp = frontSrc.Bitmap;
                    bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    Image imgRotateBmp = new Image(bmp);
                    bmp.Dispose();
                    frontSrc.Dispose();
                    backSrc = imgRotateBmp;
                    frontSrc = tempImg;
                    result.Flag = 0;
                    result.ResultMsg = "旋转、对调成功";
                }
            }
        }
        /// <summary>
        /// 纠正识别方向
        /// </summary>
        /// <param name="src">图像</param>
        /// <param name="result">结果</param>
        /// <param name="tagImage">方向定位点</param>
        /// <param name="tagImageOut">方向定位点外框</param>
        /// <param name="parameter">参数</param>
        private void TryRotate180FlipNoneRead(ref Image src, ref Result result, Graph tagImage, Graph tagImageOut, Parameter parameter)
        {
            // The search area is the tag frame clipped to the image bounds. The same area is used
            // after the 180° turn, because a sheet that was upside down brings its tag into that
            // position.
            Rectangle rectangle = new Rectangle(0, 0, src.Width, src.Height);
            rectangle.Intersect(tagImageOut.Rectangle);
            double rotate;
            PointF point = ImageProcessing.FinderImage(src
                , tagImage
                , tagImageOut
                , rectangle
                , parameter.PicLocateMinMatch
                , parameter.PointLocateMinGray
                , out rotate);
            // ImageProcessing.FinderImage signals "not found" with PointF.Empty, that is (0, 0).
            if (point != PointF.Empty)
            {
                result.Flag = 0;
                result.ResultMsg = string.Format("无需旋转,x:{0},y:{1}"
                    , point.X
                    , point.Y);
                return;
            }

            // Tries a 180°-turned copy. src is replaced, and the old image disposed, only when the
            // tag is found in the copy.
            Bitmap bmp = src.Bitmap;
            bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
            Image imgRotateBmp = new Image(bmp);
            bmp.Dispose();
            point = ImageProcessing.FinderImage(imgRotateBmp
                , tagImage
                , tagImageOut
                , rectangle
                , parameter.PicLocateMinMatch
                , parameter.PointLocateMinGray
                , out rotate);
            if (point != PointF.Empty)
            {
                src.Dispose();
                src = imgRotateBmp;
                result.Flag = 1;
                result.ResultMsg = string.Format("旋转成功,等待背面旋转180°,x:{0},y:{1}"
                    , point.X
                    , point.Y);
                return;
            }

            // Neither orientation matched. The rotated copy is discarded and src is left as it
            // was.
            imgRotateBmp.Dispose();
            result.Flag = -98;
            result.ResultMsg = "旋转识别失败";
        }

        /// <summary>
        /// 获取方向定位标记图像
        /// </summary>
        public Graph GetTagImage(IList<Page> template)
        {
            // The tag is read from the first template page only, so an empty template throws.
            return template[0].TagImage;
        }

        /// <summary>
        /// 旋转（扫描图像）
        /// </summary>
        private void Rotate90(ref Image[] srcs, IList<Page> template, Parameter param)
        {
            for (int i = 0; i < srcs.Length; i++)
            {
                Image src = srcs[i];
                // Uses the page at the same index, so the template must have at least as many
                // pages as there are images.
                Size templateSize = template.ElementAt(i).Size;

                float templateRatio = (float)templateSize.Width / templateSize.Height;
                float imageRatio = (float)src.Width / src.Height;

                // PaperSizeZoomRatio serves as the tolerance on the width/height ratio. For
                // example, a template of 2480×3508 (0.707) against a scan of 3508×2480 (1.414)
                // differs by 0.707. That exceeds a tolerance of 0.1, so the scan is turned 90°
                // clockwise.
                if (Math.Abs(templateRatio - imageRatio) > (float)param.PaperSizeZoomRatio)
                {
                    Bitmap bmp = src.Bitmap;
                    bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    Image imgRotateBmp = new Image(bmp);
                    bmp.Dispose();
                    srcs[i].Dispose();
                    srcs[i] = imgRotateBmp;
                }
            }
        }

        #endregion
    }
}
