/*
 * Builds answer-sheet templates with Layout, renders filled-in sheets with Sheet, and reads the
 * scans back through PaintTab in Distinguish mode. The tests check the Result's flag, version,
 * candidate number, absence, objective, elective and subjective answers. Bubble rectangles come
 * from Sheet.Bubble(column, row) through the Option, Digit and Elective helpers, so the template
 * and the filled scan use the same rectangles. Scans are tilted, shifted, turned, swapped, cropped
 * or given the wrong shape, to check that the page is located and put right before its marks are
 * measured. Answers prints objective results as index:result pairs, with # for the unmarked
 * questions.
 */
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;
using Scan.Core;
using Scan.Core.Control;
using Scan.Model;
using Xunit;

namespace Scan.Tests
{
    public class RecognitionTests
    {
        /// <summary>
        /// Front-page area of the direction mark: an L made of a 40 by 10 bar and a 10 by 30 bar,
        /// which looks different once the page is turned.
        /// </summary>
        private static readonly Rectangle Tag = new Rectangle(100, 30, 40, 30);

        /// <summary>
        /// Absence bubble, at column 9, row 0 of the Sheet grid.
        /// </summary>
        private static readonly Rectangle Loss = Sheet.Bubble(9, 0);

        private static readonly Rectangle Code = new Rectangle(300, 470, 260, 90);

        /// <summary>
        /// The column is the option and the row is the question minus one, except for question 5,
        /// which sits on row 16 of the back page. For example, Option(2, 3) is Bubble(3, 1).
        /// </summary>
        private static Rectangle Option(int question, int option)
        {
            return Sheet.Bubble(option, question == 5 ? 16 : question - 1);
        }

        /// <summary>
        /// Candidate-number columns 6 and 7, with the row set by the digit; the template holds only
        /// digits 0 to 3.
        /// </summary>
        private static Rectangle Digit(int column, int value)
        {
            return Sheet.Bubble(6 + column, value);
        }

        private static Rectangle Elective(int option)
        {
            return Sheet.Bubble(option, 5);
        }

        /// <summary>
        /// Front: direction mark, questions 1 to 4 (2 is multiple choice), two number columns,
        /// absence mark, elective question 21, subjective question 11 and a barcode region.
        /// Back: the rest of question 11, question 12 and question 5.
        /// </summary>
        private static Layout Standard()
        {
            var layout = new Layout(2).LocationPoints(0).LocationPoints(1);
            layout.Pages[0].Fill(new Rectangle(100, 30, 40, 10)).Fill(new Rectangle(100, 30, 10, 30));
            layout.ImageMark(0, "TagImage", Tag);
            for (int option = 0; option < 4; option++)
            {
                for (int question = 1; question <= 4; question++)
                {
                    // Only question 2 gets the trailing 1, which lets it keep several marks, as
                    // the reading 2:ABC shows.
                    layout.Add(0, "Object", Option(question, option), question, "ABCD"[option].ToString(), question == 2 ? 1 : 0);
                }
                layout.Add(1, "Object", Option(5, option), 5, "ABCD"[option].ToString());
                layout.Add(0, "Number", Digit(0, option), 1, option.ToString());
                layout.Add(0, "Number", Digit(1, option), 2, option.ToString());
            }
            layout.Add(0, "Loss", Loss);
            for (int option = 0; option < 3; option++)
            {
                layout.Add(0, "Choose", Elective(option), 21, (option + 1).ToString());
            }
            // Question 11 is split into block 1 here and block 2 on the back, and the result lists
            // them under the keys 1 and 2.
            layout.Add(0, "Subject", new Rectangle(60, 320, 480, 120), 11, blockIndex: 1);
            layout.Add(0, "NumberImage", Code, print: false);
            layout.Add(1, "Subject", new Rectangle(60, 100, 480, 200), 11, blockIndex: 2);
            layout.Add(1, "Subject", new Rectangle(60, 350, 480, 150), 12, blockIndex: 1);
            return layout;
        }

        /// <summary>
        /// One page with its location squares and one bubble, question 1 option A.
        /// </summary>
        private static Layout OneQuestion()
        {
            var layout = new Layout(1).LocationPoints(0);
            layout.Add(0, "Object", Option(1, 0), 1, "A");
            return layout;
        }

        private static string Answers(Result result)
        {
            return string.Join(" ", result.ObjectQuestion.Values.Select(q => q.Index + ":" + q.Result));
        }

        private static Result Read(Paper paper, Parameter parameter, params Bitmap[] pages)
        {
            using (var tab = new PaintTab { Mode = PaintTabMode.Distinguish })
            {
                tab.Init(paper, parameter, pages);
                return tab.Result;
            }
        }

        [Fact]
        public void PaintTabReadsATiltedSheetAgainstItsTemplate()
        {
            Layout layout = Standard();
            // One version of two pages. The callback sets a code length of 2 on page A1 to match
            // the two number columns.
            Paper paper = layout.Design(1, 2, p => p.Pages["A1"].CodeLength = 2);
            // Question 2 keeps a mark of gray 60 and drops one of gray 110 (MultiMaxDiff);
            // question 4 drops a mark of gray 60 (SingleMaxDiff).
            Sheet front = layout.Pages[0].Copy().Fill(Option(1, 1)).Fill(Option(2, 0)).Fill(Option(2, 1), 60).Fill(Option(2, 2)).Fill(Option(2, 3), 110)
                .Fill(Option(4, 3)).Fill(Option(4, 0), 60).Fill(Digit(0, 2)).Fill(Digit(1, 3)).Fill(Elective(1));
            // The back marks question 5 at option index 2, read as C. The front gives 1 B; 2 A, B
            // and C; 3 blank; 4 D; number columns 2 and 3; and elective option index 1, reported
            // as 2.
            Sheet back = layout.Pages[1].Copy().Fill(Option(5, 2));
            using (var tab = new PaintTab { Mode = PaintTabMode.Distinguish })
            {
                // The front is tilted 1 degree and shifted 8, −5; the back is tilted the other way
                // and shifted −6, 4.
                tab.Init(paper, new Parameter(), new[] { front.Scan(1f, 8, -5), back.Scan(-1f, -6, 4) });
                Result result = tab.Result;
                Assert.Equal(0, result.Flag);
                Assert.Equal("A", result.AB);
                Assert.Equal("23", result.Code);
                Assert.False(result.Loss);
                Assert.Equal("1:B 2:ABC 3:# 4:D 5:C", Answers(result));
                Assert.Equal("2", result.ChooseQuestion[21].Result);
                Assert.Equal(new[] { 11, 12 }, result.SubjectQuestion.Keys);
                Assert.Equal(new[] { "1", "2" }, result.SubjectQuestion[11].Rect.Keys);
                Assert.Equal(new[] { "第1页", "第2页" }, tab.TabPages.Cast<PaintPage>().Select(p => p.Text));
                // The tab shows the template graphs of A1 over a page image brought to the sheet's
                // size.
                Assert.Same(paper.Pages["A1"].Graphs, tab.SelectedPaintBox.Graphs);
                Assert.Equal(new Size(Sheet.Width, Sheet.Height), tab.SelectedPaintBox.OriginalImage.Size);
            }
        }

        [Fact]
        public void CandidateNumberComesFromTheBarcodeOrElseFromTheBubbles()
        {
            Layout layout = Standard();
            Paper paper = layout.Design(1, 2, p => p.Pages["A1"].CodeLength = 2);
            Sheet back = layout.Pages[1];

            // A barcode plus one marked digit: the eight-character barcode text is used rather
            // than the bubbles, even though the code length is 2.
            Result barcode = Read(paper, new Parameter(), layout.Pages[0].Copy().Barcode(Code, "20261234").Fill(Digit(0, 1)).Scan(1f, 5, 5), back.Scan());
            Assert.Equal(0, barcode.Flag);
            Assert.Equal("20261234", barcode.Code);

            // No barcode here; column 0 is blank and column 1 holds two marks, so neither digit
            // reads as a single mark.
            Result bubbles = Read(paper, new Parameter(), layout.Pages[0].Copy().Fill(Digit(1, 0)).Fill(Digit(1, 2)).Scan(), back.Scan());
            Assert.Equal(-6, bubbles.Flag);
            Assert.Equal("#>", bubbles.Code);
        }

        [Fact]
        public void AbsenceMarkEndsTheReading()
        {
            Layout layout = Standard();
            Paper paper = layout.Design(1, 2);
            // An absence mark together with an answer: Loss is set and the objective dictionary
            // stays empty, so the absence check comes before the objective reading.
            Result result = Read(paper, new Parameter(), layout.Pages[0].Copy().Fill(Loss).Fill(Option(1, 0)).Scan(), layout.Pages[1].Scan());
            Assert.Equal(-38, result.Flag);
            Assert.True(result.Loss);
            Assert.Empty(result.ObjectQuestion);
        }

        [Fact]
        public void ElectiveQuestionFallsBackToTheFirstOptionAndKeepsTheDarkestMark()
        {
            Layout layout = Standard();
            Paper paper = layout.Design(1, 2);
            Result none = Read(paper, new Parameter(), layout.Pages[0].Scan(), layout.Pages[1].Scan());
            Assert.Equal("1", none.ChooseQuestion[21].Result);

            // Option 0 is at gray 60 and option 2 is full, so the darker option 2 is reported as
            // 3.
            Result several = Read(paper, new Parameter(), layout.Pages[0].Copy().Fill(Elective(0), 60).Fill(Elective(2)).Scan(), layout.Pages[1].Scan());
            Assert.Equal("3", several.ChooseQuestion[21].Result);
        }

        [Fact]
        public void PagesScannedSidewaysUpsideDownOrSwappedArePutRight()
        {
            Layout layout = Standard();
            Paper paper = layout.Design(1, 2);
            Sheet front = layout.Pages[0].Copy().Fill(Option(1, 3));
            Sheet back = layout.Pages[1].Copy().Fill(Option(5, 1));

            Bitmap sideways = front.Scan();
            // A quarter turn gives an 800 by 600 image, which still reads as the front page with
            // its answers.
            sideways.RotateFlip(RotateFlipType.Rotate270FlipNone);
            Assert.Equal("1:D 2:# 3:# 4:# 5:B", Answers(Read(paper, new Parameter(), sideways, back.Scan())));

            Bitmap upsideDownFront = front.Scan();
            upsideDownFront.RotateFlip(RotateFlipType.Rotate180FlipNone);
            Bitmap upsideDownBack = back.Scan();
            upsideDownBack.RotateFlip(RotateFlipType.Rotate180FlipNone);
            // Both pages are upside down and the back is fed first; the front is still found and
            // read.
            Result swapped = Read(paper, new Parameter(), upsideDownBack, upsideDownFront);
            Assert.Equal("1:D 2:# 3:# 4:# 5:B", Answers(swapped));

            // A one-page sheet has no back page to turn with it.
            Layout single = OneQuestion();
            // OneQuestion has no direction mark, so the same L and its TagImage are added here.
            single.Pages[0].Fill(new Rectangle(100, 30, 40, 10)).Fill(new Rectangle(100, 30, 10, 30));
            single.ImageMark(0, "TagImage", Tag);
            Paper onePage = single.Design(1, 1);
            Sheet marked = single.Pages[0].Copy().Fill(Option(1, 0));
            Bitmap upsideDown = marked.Scan();
            upsideDown.RotateFlip(RotateFlipType.Rotate180FlipNone);
            Assert.Equal("1:A", Answers(Read(onePage, new Parameter(), marked.Scan())));
            Assert.Equal("1:A", Answers(Read(onePage, new Parameter(), upsideDown)));
        }

        [Fact]
        public void VersionBIsReadOnTheSecondPassAndBothMarksAreAnError()
        {
            var layout = new Layout(2);
            for (int page = 0; page < 2; page++)
            {
                foreach (Rectangle mark in Sheet.Marks)
                {
                    layout.ImageMark(page, "LocationImage", mark);
                }
                layout.Add(page, "A", Sheet.Bubble(0, 10));
                layout.Add(page, "B", Sheet.Bubble(1, 10));
                // The versions put question 1 on different rows.
                layout.Add(page, "Object", Sheet.Bubble(0, page * 3), 1, "A");
                layout.Add(page, "Object", Sheet.Bubble(1, page * 3), 1, "B");
            }
            // Two versions of one page each. Layout page 0 is version A and page 1 is version B,
            // and each page holds both version bubbles on row 10.
            Paper paper = layout.Design(2, 1).Clone();

            // Version B's page, with its mark in column 1 and answer B on row 3, tilted and
            // shifted.
            Result versionB = Read(paper, new Parameter(), layout.Pages[1].Copy().Fill(Sheet.Bubble(1, 10)).Fill(Sheet.Bubble(1, 3)).Scan(-1f, 6, 6));
            Assert.Equal(0, versionB.Flag);
            Assert.Equal("B", versionB.AB);
            Assert.Equal("1:B", Answers(versionB));

            Result both = Read(paper, new Parameter(), layout.Pages[0].Copy().Fill(Sheet.Bubble(0, 10)).Fill(Sheet.Bubble(1, 10)).Scan());
            Assert.Equal(-8, both.Flag);
        }

        [Fact]
        public void PageOfWrongProportionsOrWithoutALocationMarkIsRefused()
        {
            Layout layout = OneQuestion();
            Paper paper = layout.Design(1, 1);

            // 240 by 800 is far from the sheet's 600 by 800 proportions, so the page is refused
            // before any mark is looked for.
            Result narrow = Read(paper, new Parameter(), new Bitmap(240, 800));
            Assert.Equal(-1, narrow.Flag);

            // Sheet(false) with only the first two of Sheet.Marks filled lacks the remaining
            // location marks.
            Result unmarked = Read(paper, new Parameter(), new Sheet(false).Fill(Sheet.Marks[0]).Fill(Sheet.Marks[1]).Scan());
            Assert.Equal(-4, unmarked.Flag);
        }

        [Fact]
        public void PartOfThePageThatTheScanMissesReadsAsBlankPaper()
        {
            var layout = new Layout(1).LocationPoints(0);
            // The bubble covers rows 786 to 798, near the bottom of the 800-row page.
            layout.Add(0, "Object", new Rectangle(100, 786, 24, 12), 1, "A");
            Paper paper = layout.Design(1, 1);
            // Shifted down, the scan misses the bottom edge of the page and has a dark top edge.
            Bitmap page = layout.Pages[0].Copy().Fill(new Rectangle(0, -15, Sheet.Width, 12)).Scan(0, 0, 15);
            // The 15-row shift pushes the bubble past the bottom edge, and the band filled at rows
            // −15 to −3 lands on rows 0 to 12. The part that is lost reads as blank, so question 1
            // has no answer.
            Assert.Equal("1:#", Answers(Read(paper, new Parameter(), page)));
        }

        [Fact]
        public void ImageMarkIsSavedWithoutChangingThePage()
        {
            var page = new Image<Gray, byte>(new Sheet().Fill(Tag, 100).Scan());
            var mark = new Graph { RectangleF = Tag };
            ImageProcessing.FindImageAnchor(page, new[] { mark }, 150);
            Assert.StartsWith("000", mark.ImageBase64);
            // After the anchor image is saved, the page pixel inside Tag must still be 100.
            Assert.Equal(100, page.Data[Tag.Y + 5, Tag.X + 5, 0]);
        }

        [Fact]
        public void BoardOffsetsInflateOrShrinkTheBubbleThatIsRead()
        {
            Layout layout = OneQuestion();
            Paper paper = layout.Design(1, 1);
            // A small mark in the middle of the bubble fills too little of it to count.
            Rectangle middle = Rectangle.Inflate(Option(1, 0), -7, -5);
            Bitmap page = layout.Pages[0].Copy().Fill(middle).Scan();

            Assert.Equal("1:#", Answers(Read(paper, new Parameter(), (Bitmap)page.Clone())));
            // Offsets of −7 and −5 shrink the read area to exactly the marked part, so the mark
            // now counts. The first read gets a clone so that the second read has a bitmap of its
            // own.
            Assert.Equal("1:A", Answers(Read(paper, new Parameter { BoardWidthOffset = -7, BoardHeightOffset = -5 }, page)));
        }

        [Fact]
        public void TemplateListsEachVersionsQuestionsInIndexOrderAndSetsTheGraphsForDisplay()
        {
            // With Design(2, 2), pages 0 and 1 become version A, page 2 becomes version B, and
            // page 3 holds nothing.
            var layout = new Layout(4);
            layout.Add(0, "Object", Option(1, 0), 3, "A");
            layout.Add(0, "Choose", Option(2, 0), 12, "1");
            layout.Add(0, "Choose", Option(3, 0), 11, "1");
            layout.Add(0, "Subject", new Rectangle(60, 400, 400, 100), 7, blockIndex: 1);
            layout.Add(1, "Object", Option(1, 0), 2, "A");
            layout.Add(1, "Object", Option(2, 0), 1, "A");
            layout.Add(1, "Subject", new Rectangle(60, 400, 400, 100), 5, blockIndex: 1);
            layout.Add(2, "Object", Option(1, 0), 9, "A");
            layout.Add(0, "LocationImage", Sheet.Marks[0], print: false);
            layout.Add(0, "Line", new Rectangle(60, 600, 400, 10), print: false);
            Paper paper = layout.Design(2, 2);

            // Keys come out sorted by question index, whatever order or page the graphs were added
            // on: 3, 2, 1 become 1, 2, 3.
            Assert.Equal(new[] { 1, 2, 3 }, paper.AllObjectiveQuestion("A").Keys);
            Assert.Equal(new[] { 9 }, paper.AllObjectiveQuestion("B").Keys);
            Assert.Equal(new[] { 11, 12 }, paper.AllChooseQuestion("A").Keys);
            Assert.Equal(new[] { 5, 7 }, paper.AllSubjectQuestion("A").Keys);

            // Visible() sets each graph's Visible and Enable flags by type, as the asserts below
            // list.
            paper.Visible();
            Graph[] graphs = paper.Pages.Values.SelectMany(p => p.Graphs.Values).ToArray();
            Assert.All(graphs.Where(g => g.Type == "LocationPoint"), g => Assert.True(g.Visible && g.Enable));
            Assert.All(graphs.Where(g => g.Type == "LocationImage"), g => Assert.True(!g.Visible && g.Enable));
            Assert.All(graphs.Where(g => g.Type == "Subject" || g.Type == "Line"), g => Assert.False(g.Visible));
            Assert.All(graphs.Where(g => g.Type == "Object"), g => Assert.False(g.Enable));
            Assert.All(graphs.Where(g => g.Type == "Choose"), g => Assert.True(g.Visible && g.Enable));
        }
    }
}
