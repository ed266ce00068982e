/*
 * A borderless, topmost, maximized canvas that is driven from the keyboard and speaks its feedback
 * aloud. In paint mode, mouse drags build a preview stroke that OnPaint draws over the stored
 * bitmap, and releasing the button commits the stroke to that bitmap. In viewing mode, drags read
 * the bitmap pixel under the cursor and play a sound over painted, non-white pixels. Keys switch
 * modes, change the pen's width and colour, and save, open or clear the picture. The pen width is
 * written to a "settings" file on close and read back at start.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Media;
using System.Speech.Synthesis;
using System.Windows.Forms;

public class BlindPaint: Form {
    private Point prevPt = new Point(0,0), curPt = new Point(0,0);
    private bool mouseDown;
    /// <summary>
    /// modePaint picks drawing or pixel sampling for drags, modeColor makes the colour letter keys
    /// active until Escape, and modeDelete holds a pending clear until Y, N or Escape.
    /// </summary>
    private bool modePaint = true, modeColor = false, modeDelete = false, modeEraser = false;
    private Pen pen = new Pen(Color.Black, 20);
    private Bitmap picture;
    private SpeechSynthesizer synth = new SpeechSynthesizer();
    /// <summary>
    /// Holds the current stroke as boxed Points added in pairs, so moves A→B then B→C store
    /// A,B,B,C, and DrawLines draws the repeated B as a zero-length segment.
    /// </summary>
    private ArrayList points = new ArrayList();

    public BlindPaint() {
        Text = "BlindPaint 0.5 Copyright © by Alex Sample 2009";
        WindowState = FormWindowState.Maximized;
        BackColor = Color.White;
        KeyDown += new KeyEventHandler(KeyDownEvent);
        FormBorderStyle = FormBorderStyle.None;
        TopMost = true;
        DoubleBuffered = true;
        // Reads the width saved on the last close; without a "settings" file that holds an integer
        // the pen keeps its width of 20.
        pen.Width = getLineThickness();
        picture = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
        
		speakText("Welcome");
	}

    protected override void OnClosed(EventArgs e) {
	setLineThickness((int)pen.Width);
    }
    
    private int getLineThickness() {
	int i;
	if (!File.Exists("settings")) return (int)pen.Width;
	StreamReader f = new StreamReader("settings");
	// An empty file makes ReadLine return null, which TryParse rejects, so the current width is
	// kept.
	if (!int.TryParse(f.ReadLine(), out i)) i = (int)pen.Width;
	f.Close();

	return i;
    }

    private void setLineThickness(int thickness) {
	// Overwrites any existing "settings" file in the working directory.
	StreamWriter f = new StreamWriter("settings");
	f.WriteLine(thickness);
	f.Close();
    }

    protected override void OnMouseDown(MouseEventArgs e) {
        prevPt = new Point(e.X, e.Y);
        mouseDown = true;
    }

    protected override void OnMouseUp(MouseEventArgs e) {
        mouseDown = false;

	Graphics g = Graphics.FromImage(picture);
	object[] o = points.ToArray();
	// A click with no movement leaves the list empty, so nothing is drawn.
	if (o.Length > 1) {
	    Point[] p = new Point[o.Length];
	    for (int i = 0; i < p.Length; i++) {
		p[i] = (Point)o[i];
	    }
	    g.DrawLines(pen, p);    
	}
	g.Dispose();
	points.Clear();
    }

    protected override void OnMouseMove(MouseEventArgs e) {
	
        if (mouseDown == true) {
	    if (modePaint) {
		curPt = new Point(e.X, e.Y);

		// Draw temp lines
		points.Add(prevPt);
		points.Add(curPt);

		// Repaints synchronously, and OnPaint draws the bitmap with the growing stroke on top.
		Refresh();

		prevPt = curPt;
	    	
	    }
	    else {
		int x = e.X;
		int y = e.Y;
		// GetPixel throws for coordinates outside the bitmap.
		if (x < ClientSize.Width && x >= 0 && y < ClientSize.Height && y >= 0) {
		    Color c = picture.GetPixel(x,y);
		    Console.WriteLine(c);
		    // Any pixel never painted is fully transparent (all four channels 0), and white is
		    // the canvas left by clear, open or the eraser: neither sounds.
		    if (c.A != 0 && (c.R != 255 || c.B != 255 || c.G != 255)) {
			PlaySound("sound1.wav");
		    }
		}
	    }
	}
    }

    private void PlaySound(string sound) {
	SoundPlayer f = new SoundPlayer();
	f.SoundLocation = sound;
	f.Load();
	// PlaySync blocks the UI thread until the sound ends, so moves that arrive meanwhile are
	// handled only afterwards.
	f.PlaySync();
    }

    private void saveImage(string filename, bool tmp) {
	picture.Save(filename);
    }

    private void deleteAll() {
	Graphics g = Graphics.FromImage(picture);
	// Makes every pixel opaque white, which viewing mode treats as silent.
	g.FillRectangle(Brushes.White, 0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
	g.Dispose();
	Refresh();
    }

    private void KeyDownEvent(Object sender, KeyEventArgs e) {
	if (e.KeyCode == Keys.S) {
	    SaveFileDialog f = new SaveFileDialog(); 
	    f.Filter = "bmp files (*.bmp)|*.bmp|All files (*.*)|*.*";
	    if (f.ShowDialog() == DialogResult.OK) {
		saveImage(f.FileName, false);
	    }
	    Refresh(); 
	}
	if (e.KeyCode == Keys.O) {
	    speakText("Open file.");
	    OpenFileDialog f = new OpenFileDialog(); 
	    f.Filter = "bmp files (*.bmp)|*.bmp|All files (*.*)|*.*";
	    if (f.ShowDialog() == DialogResult.OK) {
		// Loaded before the canvas is cleared: a file that holds no picture throws here.
		Bitmap b = new Bitmap(f.FileName);
		deleteAll();
		Graphics g = Graphics.FromImage(picture);
		// Drawn at the origin: parts of a larger image beyond the bitmap are clipped, and a
		// smaller one leaves the rest white.
		g.DrawImage(b, 0, 0);
		b.Dispose();
		g.Dispose();
	    }
	    Refresh();
	}

	// Viewing mode
	if (e.KeyCode == Keys.V) {
	    speakText("Viewing mode");
	    modePaint = false;
	    Refresh();
	}

	// Paint mode
	if (e.KeyCode == Keys.P) {
	    speakText("Painting mode");
	    modePaint = true;
	    Refresh();
	}

	// Thinner
	if (e.KeyCode == Keys.Left) {
	    speakText("Thinner line");
	    // The width stops at 5, the thinnest of the steps from 20.
	    if (pen.Width > 5f) pen.Width -= 5f;
	    speakText(pen.Width + " points");
	}

	// Thicker
	if (e.KeyCode == Keys.Right) {
	    // No upper bound is checked here.
	    pen.Width += 5f;
	    speakText(pen.Width + " points");
	}

	// Color mode
	if (e.KeyCode == Keys.C) {
	    speakText("Color mode");
	    modeColor = true;
	}

	// Eraser
	if (e.KeyCode == Keys.E) {
	    pen.Color = Color.White;
	    speakText("Eraser");
	    modeEraser = true;
	}
	
	// Escape is tested separately by the eraser, delete and colour blocks, so one press can leave
	// all three states.
	if (modeEraser) { 
	    if (e.KeyCode == Keys.Escape) {
		modeEraser = false;
		pen.Color = Color.Black;
		speakText("Eraser disabled");
		}
	}
	
	// Deletion
	if (e.KeyCode == Keys.D) {
	    modeDelete = true;
	     speakText("Really delete all? Press Y to confirm.");
	}
	// Y does nothing unless D has set a pending delete.
	if (modeDelete && e.KeyCode == Keys.Y) {
		deleteAll();
		modeDelete = false;
	}
	if (modeDelete && (e.KeyCode == Keys.N || e.KeyCode == Keys.Escape)) {
		modeDelete = false;
		speakText("Not deleted");
	}

	// About
	if (e.KeyCode == Keys.F1) {
	    speakText("About. Blind Paint 0.5 Copyright by Alex Sample 2009");
	}

	if (modeColor) {
	    if (e.KeyCode == Keys.W) {
		pen.Color = Color.White;
		speakText("White");
	    }
	    if (e.KeyCode == Keys.B) {
		pen.Color = Color.Black;
		speakText("Black");
	    }
	    if (e.KeyCode == Keys.M) {
		pen.Color = Color.Navy;
		speakText("Marine Blue");
	    }
	    if (e.KeyCode == Keys.R) {
		pen.Color = Color.Red;
		speakText("Red");
	    }
	    if (e.KeyCode == Keys.G) {
		pen.Color = Color.Green;
		speakText("Green");
	    }

	    if (e.KeyCode == Keys.Escape) {
			modeColor = false;
			speakText("Leaving color mode");
	    }

	}
    }

    private void speakText(String text) {
	// Cancelling first means only the latest message is heard when keys come quickly.
	synth.SpeakAsyncCancelAll();
	synth.SpeakAsync(text);
    }

    protected override void OnPaint(PaintEventArgs p) {
	// The committed bitmap comes first so the preview stroke appears above it.
	p.Graphics.DrawImage(picture, 0, 0);

	object[] o = points.ToArray();
	if (o.Length > 1) {
	    Point[] pt = new Point[o.Length];
	    for (int i = 0; i < pt.Length; i++) {
		pt[i] = (Point)o[i];
	    }
	    p.Graphics.DrawLines(pen, pt);	    
	}
    }

    /// <summary>
    /// Single-threaded apartment state is required by the file dialogs that the key handler opens.
    /// </summary>
    [STAThread]
    public static void Main() {
        Application.Run(new BlindPaint());
    }
}
