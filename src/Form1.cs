/*
 * A Windows Forms window for trimming a WAV file. Open loads the input into a native
 * `scWaveFormat` held in `wave`, and the paint handler draws that wave as one min/max bar per
 * pixel column for each channel. Trim does not use `wave`: it reads the input again into its own
 * stack copy, narrows the data pointer and frame count to the chosen window, and writes the
 * result. On success it shows the same trim as two argument strings, one quoted and
 * space-separated and one comma-separated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace scTrimWave
{
    internal unsafe class Form1 : Form
    {
        private TextBox inputBox;
        private TextBox outputBox;
        private TextBox startBox;
        private TextBox lengthBox;
        private Label infoLabel = new Label();
        private TextBox argumentsBox = new TextBox();
        private PictureBox waveBox = new PictureBox();
        /// <summary>
        /// Null while nothing is loaded. OpenClick allocates it with Module1.@new, and only
        /// FreeWave releases it.
        /// </summary>
        private global::scWaveFormat* wave;

        public Form1()
        {
            Text = "scTrimWave";
            ClientSize = new Size(600, 420);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            inputBox = AddField("Input file", 0);
            outputBox = AddField("Output file", 1);
            startBox = AddField("Start (sec)", 2);
            lengthBox = AddField("Length (sec)", 3);
            AddButton("Open", 12, OpenClick);
            AddButton("Trim", 100, TrimClick);
            infoLabel.SetBounds(190, 130, 400, 20);
            Controls.Add(infoLabel);
            argumentsBox.Multiline = true;
            argumentsBox.ReadOnly = true;
            argumentsBox.SetBounds(12, 156, 576, 40);
            Controls.Add(argumentsBox);
            waveBox.SetBounds(12, 204, 576, 204);
            waveBox.BorderStyle = BorderStyle.FixedSingle;
            waveBox.Paint += WavePaint;
            Controls.Add(waveBox);
        }

        /// <summary>
        /// Rows are 28 pixels apart. The label sits 3 pixels below its box so the texts line up;
        /// for example, row 2 puts the label at y 71 and the box at y 68.
        /// </summary>
        private TextBox AddField(string caption, int row)
        {
            Label label = new Label();
            label.Text = caption;
            label.SetBounds(12, 15 + row * 28, 100, 20);
            Controls.Add(label);
            TextBox box = new TextBox();
            box.SetBounds(120, 12 + row * 28, 468, 20);
            Controls.Add(box);
            return box;
        }

        private void AddButton(string caption, int left, EventHandler click)
        {
            Button button = new Button();
            button.Text = caption;
            button.SetBounds(left, 126, 80, 24);
            button.Click += click;
            Controls.Add(button);
        }

        /// <summary>
        /// The data buffer is freed first because its pointer is read through `wave`. Nulling the
        /// field lets repeated calls do nothing and makes WavePaint draw nothing.
        /// </summary>
        private void FreeWave()
        {
            if (wave != null)
            {
                Module1.delete(wave->data);
                Module1.delete(wave);
                wave = null;
            }
        }

        private void OpenClick(object sender, EventArgs e)
        {
            // Releases the previous load before the pointer is overwritten.
            FreeWave();
            wave = (global::scWaveFormat*)Module1.@new((uint)sizeof(global::scWaveFormat));
            Module1.InitWaveFormat(wave, Module1.ToAnsiString(inputBox.Text));
            infoLabel.Text = "";
            // With no samples the wave is dropped, but Invalidate below still runs, so the old
            // drawing is cleared.
            if (Module1.GetSampleCount(wave) <= 0)
            {
                FreeWave();
                MessageBox.Show("No samples could be read from \"" + inputBox.Text + "\".", Text);
            }
            else
            {
                infoLabel.Text = Module1.GetChannelCount(wave) + " ch, " + Module1.GetSampleCount(wave) + " samples, " + Module1.GetLengthSeconds(wave) + " sec";
            }
            waveBox.Invalidate();
        }

        private void WavePaint(object sender, PaintEventArgs e)
        {
            if (wave == null)
            {
                return;
            }
            int channels = Module1.GetChannelCount(wave);
            int width = waveBox.ClientSize.Width;
            // Each channel gets an equal horizontal band, and `middle` is that band's centre line.
            int band = waveBox.ClientSize.Height / channels;
            double seconds = Module1.GetLengthSeconds(wave);
            int min;
            int max;
            for (int channel = 0; channel < channels; channel++)
            {
                int middle = band * channel + band / 2;
                for (int x = 0; x < width; x++)
                {
                    // Pixel column x covers the window from x*seconds/width lasting seconds/width.
                    // For example, 1.5 s across 500 pixels gives column 10 the span 0.03 to 0.033
                    // s.
                    Module1.GetVolumeRange(wave, x * seconds / width, seconds / width, channel, &min, &max);
                    // Values are scaled as if they span 65536 steps onto the band height. With a
                    // band of 100, a max of 32767 reaches 49 pixels above the middle. The +1 keeps
                    // a silent column one pixel tall.
                    e.Graphics.FillRectangle(Brushes.Navy, x, middle - max * band / 65536, 1, (max - min) * band / 65536 + 1);
                }
            }
        }

        private void TrimClick(object sender, EventArgs e)
        {
            double start;
            double length;
            // double.TryParse uses the current culture, so the decimal separator follows the
            // system settings.
            if (inputBox.Text == "" || outputBox.Text == "" || !double.TryParse(startBox.Text, out start) || !double.TryParse(lengthBox.Text, out length))
            {
                MessageBox.Show("Enter the input file, the output file, and the start and length in seconds.", Text);
                return;
            }
            WAVE_TRIM_INFO info = new WAVE_TRIM_INFO(inputBox.Text, outputBox.Text, start, length);
            // A nonzero result is whatever Trim returned, and it is shown as is.
            int result = Trim(info);
            if (result != 0)
            {
                MessageBox.Show("\"" + info.input + "\" could not be trimmed into \"" + info.output + "\" (" + result + ").", Text);
                return;
            }
            argumentsBox.Text = Module1.BuildQuotedArguments(info.input, info.output, info.start_sec, info.length_sec) + Environment.NewLine + Module1.BuildCommaArguments(info.input, info.output, info.start_sec, info.length_sec);
        }

        /// <summary>
        /// Works on a local struct, so the form's loaded wave is never touched.
        /// </summary>
        internal static int Trim(WAVE_TRIM_INFO info)
        {
            global::scWaveFormat wave;
            Module1.InitWaveFormat(&wave);
            int result = Module1.ReadFile(&wave, Module1.ToAnsiString(info.input));
            // Keeps the original buffer pointer because `wave.data` is advanced below and could no
            // longer be passed to delete.
            sbyte* buffer = wave.data;
            if (result == 0)
            {
                int first = FrameAt(info.start_sec, &wave);
                // Max keeps a negative length from producing a negative frame count; it yields 0
                // frames instead.
                int last = Math.Max(first, FrameAt(info.start_sec + info.length_sec, &wave));
                // Skips `first` whole frames. At stereo 16-bit, block_align is 4, so a start frame
                // of 250 moves the pointer by 1000 bytes.
                wave.data += first * wave.block_align;
                wave.frame_num = last - first;
                result = Module1.WriteFile(&wave, Module1.ToAnsiString(info.output));
            }
            Module1.delete(buffer);
            return result;
        }

        /// <summary>
        /// Rounds to the nearest frame and clamps to the range 0 to the sample count. For example,
        /// 5.9 s at 1000 Hz gives 5900.5, which is clamped to 1000 for a 1000-frame file.
        /// </summary>
        private static int FrameAt(double seconds, global::scWaveFormat* wave)
        {
            return (int)Math.Max(0, Math.Min(seconds * wave->samples_per_sec + 0.5, Module1.GetSampleCount(wave)));
        }
    }
}
