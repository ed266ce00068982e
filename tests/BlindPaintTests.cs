/*
 * Tests drive BlindPaint's form directly through its key and mouse handlers and check the results
 * three ways. Spoken messages are read back from captured console output. Pixels are read by
 * entering viewing mode, and sound is detected by whether played.raw exists. File dialogs are
 * answered by a timer that has to be armed before the key that opens them. Each test gets a fresh
 * form with the width setting reset to 20, and parallel runs are disabled because every test
 * shares the console and these files.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The program's own form, driven as its window drives it: keys through KeyDown, and the mouse.
public class Paint : BlindPaint {
    /// <summary>
    /// Calling the protected handler directly means key handling runs without focus or a running
    /// message loop.
    /// </summary>
    public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }

    // Presses the button at the first point and moves through all of them; Drag also releases.
    public void Press(params Point[] points) {
        // Every point gets a move, including the first, so a single-point Press still sends one
        // move; no release is sent, so the stroke stays open.
        OnMouseDown(At(points[0]));
        foreach (Point p in points) OnMouseMove(At(p));
    }

    public void Drag(params Point[] points) {
        Press(points);
        // The release is sent at the first point, not the last: Drag(A, B) releases at A.
        OnMouseUp(At(points[0]));
    }

    static MouseEventArgs At(Point p) { return new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0); }
}

public class BlindPaintTests : IDisposable {
    /// <summary>
    /// These are the exact strings Color.ToString gives for opaque black and white, matching the
    /// lines viewing mode prints.
    /// </summary>
    const string Black = "Color [A=255, R=0, G=0, B=0]", White = "Color [A=255, R=255, G=255, B=255]";
    /// <summary>
    /// A and B make a horizontal stroke at y = 40 with Mid halfway between them; C and D lie 60
    /// pixels lower, where the tests expect no ink from the A-B stroke.
    /// </summary>
    static readonly Point A = new Point(0, 40), Mid = new Point(70, 40), B = new Point(140, 40);
    static readonly Point C = new Point(40, 100), D = new Point(140, 100);
    /// <summary>
    /// Output is never cleared during a test, so AssertSaid matches anything said since the
    /// constructor ran.
    /// </summary>
    readonly StringWriter output = new StringWriter();
    Paint paint;

    /// <summary>
    /// Width 20 makes the announced point sizes predictable, for example 20 - 5 = 15, and deleting
    /// played.raw lets Sounded start false.
    /// </summary>
    public BlindPaintTests() {
        File.WriteAllText("settings", "20");
        File.Delete("played.raw");
        Console.SetOut(output);
        paint = new Paint();
        paint.Show();
    }

    public void Dispose() { paint.Close(); }

    string[] Said() { return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None); }

    void AssertSaid(params string[] lines) {
        // Contains on an array needs a whole-line match, so each expected message must be the
        // complete spoken text.
        foreach (string line in lines) Assert.Contains("Speech: " + line, Said());
    }

    // Viewing mode prints each pixel it looks at: the colour printed at p.
    string Look(Point p) {
        // V followed by a single-point Drag presses, moves once and releases on p. Earlier Look
        // calls also print colours, so Last picks this one.
        paint.Key(Keys.V);
        paint.Drag(p);
        return Said().Last(l => l.StartsWith("Color"));
    }

    // The sound card stand-in writes played.raw once a sound starts.
    static bool Sounded() { return File.Exists("played.raw"); }

    // Answers the next file dialog from a Forms timer: the file and OK, or Cancel for null. Test
    // pictures are not named .bmp: Mono's dialog makes thumbnails of those on a thread that can
    // deadlock its closing.
    static void Answer(string file) {
        // A Forms timer ticks on the UI thread, so it still fires while the modal dialog's loop
        // pumps messages.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += delegate {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            // Until a modal form appears the timer keeps polling every 100 ms.
            if (dialog == null) return;
            // Stopping first keeps a later tick from clicking in some other dialog.
            timer.Stop();
            if (file != null) dialog.ActiveControl.Text = Path.GetFullPath(file);
            ((Button)(file != null ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
        };
        timer.Start();
    }

    // S, answered with a new file: an existing one would ask before overwriting.
    void Save(string file) {
        File.Delete(file);
        // Answer has to be armed before the key, because Key blocks until the dialog closes.
        Answer(file);
        paint.Key(Keys.S);
    }

    [Fact]
    public void StartOpensAWhiteMaximizedBorderlessWindowWithTheSavedWidth() {
        // The constructor's form already read width 20, so a new form is needed to pick up 35.
        paint.Close();
        File.WriteAllText("settings", "35");
        paint = new Paint();
        // Xvfb has no window manager to maximize a shown window, so this is read before.
        Assert.Equal(FormWindowState.Maximized, paint.WindowState);
        paint.Show();
        Assert.Equal(Color.White, paint.BackColor);
        Assert.Equal(FormBorderStyle.None, paint.FormBorderStyle);
        // 35 + 5 = 40 points.
        paint.Key(Keys.Right);
        AssertSaid("Welcome", "40 points");
        // Without a settings file, or with one that holds no integer, the pen keeps 20.
        File.Delete("settings");
        // Falls back to 20, so Right gives 25 and Left below gives 15.
        new Paint().Key(Keys.Right);
        File.WriteAllText("settings", "wide");
        new Paint().Key(Keys.Left);
        AssertSaid("25 points", "15 points");
    }

    [Fact]
    public void PaintingDrawsAStrokeThatShowsWhileDrawingAndStays() {
        paint.Press(A, B);
        using (var shown = new Bitmap(200, 100)) {
            paint.DrawToBitmap(shown, new Rectangle(0, 0, 200, 100));
            Assert.Equal(Color.Black.ToArgb(), shown.GetPixel(Mid.X, Mid.Y).ToArgb());
        }
        // Pressing and releasing at B ends the stroke that Press left open.
        paint.Drag(B);
        Assert.Equal(Black, Look(Mid));
    }

    [Fact]
    public void ViewingSoundsOverPaintOnly() {
        paint.Drag(A, B);
        // Unpainted canvas reads as transparent black (A=0), not white, and looking there makes no
        // sound.
        Assert.Equal("Color [A=0, R=0, G=0, B=0]", Look(C));
        Assert.False(Sounded());
        Assert.Equal(Black, Look(A));
        Assert.True(Sounded());
        AssertSaid("Viewing mode");
    }

    [Fact]
    public void ViewingIsSilentWhereEraserOrDeleteAllLeftWhite() {
        // The erased Mid and the cleared C read white, yet neither may sound.
        paint.Drag(A, B);
        paint.Key(Keys.E);
        paint.Drag(A, B);
        Look(Mid);
        paint.Key(Keys.P);
        paint.Key(Keys.D);
        paint.Key(Keys.Y);
        Look(C);
        Assert.False(Sounded());
    }

    [Fact]
    public void LeftAndRightChangeTheWidthByFive() {
        // 20 - 5 = 15, then two presses of Right give 20 and 25.
        paint.Key(Keys.Left);
        AssertSaid("Thinner line", "15 points");
        paint.Key(Keys.Right);
        paint.Key(Keys.Right);
        AssertSaid("25 points");
    }

    [Fact]
    public void ClosingRemembersTheWidthForTheNextStart() {
        paint.Key(Keys.Right);
        paint.Close();
        // The saved file must hold 25 so the next start announces 25 + 5 = 30.
        Assert.Equal("25", File.ReadAllText("settings").Trim());
        paint = new Paint();
        paint.Key(Keys.Right);
        AssertSaid("30 points");
    }

    [Fact]
    public void ColorModeChoosesThePenColourUntilEscape() {
        paint.Key(Keys.C);
        paint.Key(Keys.R);
        paint.Drag(A, B);
        Assert.Equal("Color [A=255, R=255, G=0, B=0]", Look(Mid));
        paint.Key(Keys.P);
        paint.Key(Keys.Escape);
        paint.Key(Keys.G);
        AssertSaid("Color mode", "Red", "Leaving color mode");
        // After Escape, G no longer names a colour.
        Assert.DoesNotContain("Speech: Green", Said());
    }

    [Fact]
    public void EraserPaintsWhiteUntilEscape() {
        paint.Drag(A, B);
        paint.Key(Keys.E);
        paint.Drag(A, B);
        paint.Key(Keys.Escape);
        paint.Drag(C, D);
        AssertSaid("Eraser", "Eraser disabled");
        Assert.Equal(White, Look(Mid));
        Assert.Equal(Black, Look(C));
    }

    [Fact]
    public void DeleteAllClearsOnlyWhenConfirmed() {
        paint.Drag(A, B);
        paint.Key(Keys.D);
        // N declines, so the stroke must survive.
        paint.Key(Keys.N);
        AssertSaid("Really delete all? Press Y to confirm.", "Not deleted");
        Assert.Equal(Black, Look(Mid));
        paint.Key(Keys.D);
        paint.Key(Keys.Y);
        Assert.Equal(White, Look(Mid));
    }

    [Fact]
    public void SaveWritesThePictureToTheChosenFile() {
        paint.Drag(A, B);
        Save("saved.pic");
        using (var saved = new Bitmap("saved.pic"))
            Assert.Equal(Color.Black.ToArgb(), saved.GetPixel(Mid.X, Mid.Y).ToArgb());
    }

    [Fact]
    public void OpenReplacesTheCanvasWithTheChosenPicture() {
        paint.Drag(A, B);
        Save("picture.pic");
        // The C-D stroke is drawn after the save and so is missing from the file; after opening, C
        // reads white rather than transparent.
        paint.Drag(C, D);
        Answer("picture.pic");
        paint.Key(Keys.O);
        AssertSaid("Open file.");
        Assert.Equal(Black, Look(Mid));
        Assert.Equal(White, Look(C));
    }

    [Fact]
    public void OpenKeepsTheCanvasWhenCancelledOrTheFileHoldsNoPicture() {
        paint.Drag(A, B);
        Answer(null);
        paint.Key(Keys.O);
        Assert.Equal(Black, Look(Mid));
        File.WriteAllText("note.pic", "no picture");
        Answer("note.pic");
        // The failure escapes the key handler as an exception, and the check after it shows the
        // canvas left unchanged.
        Assert.ThrowsAny<Exception>(() => paint.Key(Keys.O));
        Assert.Equal(Black, Look(Mid));
    }

    [Fact]
    public void F1SaysAbout() {
        paint.Key(Keys.F1);
        AssertSaid("About. Blind Paint 0.5 Copyright by Alex Sample 2009");
    }
}
