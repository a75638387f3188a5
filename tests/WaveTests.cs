/*
 * xUnit tests that write small PCM files to the temp directory at 1000 Hz, so frame n falls at n
 * milliseconds. They read these files back through Module1, checking format fields, sample values,
 * volume ranges, write round trips, argument strings and Trim's output. WriteWave places a padded
 * LIST chunk before the data so that reading must skip and pad chunks.
 */
using System;
using System.IO;
using Xunit;

public unsafe class WaveTests
{
    // a PCM WAV whose samples are given interleaved, with a LIST chunk before its data
    private static string WriteWave(string name, int channels, int bits, int[] samples)
    {
        string path = Path.Combine(Path.GetTempPath(), name);
        int bytes = bits / 8;
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            // The RIFF size counts "WAVE" (4), the fmt chunk (24), the LIST chunk (8 plus 3 data
            // bytes plus 1 pad byte) and the data header (8), followed by the samples.
            w.Write(0x46464952); w.Write(4 + 24 + 12 + 8 + samples.Length * bytes); w.Write(0x45564157);
            w.Write(0x20746d66); w.Write(16); w.Write((short)1); w.Write((short)channels);
            w.Write(1000); w.Write(1000 * channels * bytes); w.Write((short)(channels * bytes)); w.Write((short)bits);
            w.Write(0x5453494c); w.Write(3); w.Write(new byte[] { 1, 2, 3, 0 });
            w.Write(0x61746164); w.Write(samples.Length * bytes);
            foreach (int s in samples)
            {
                // 16-bit samples are written as shorts and all others as single bytes.
                if (bits == 16) w.Write((short)s); else w.Write((byte)s);
            }
        }
        return path;
    }

    private static int[] Stereo(int frames)
    {
        // Left holds i and right holds -i, so each value identifies its frame and channel.
        int[] samples = new int[frames * 2];
        for (int i = 0; i < frames; i++)
        {
            samples[2 * i] = i;
            samples[2 * i + 1] = -i;
        }
        return samples;
    }

    private static int Read(string path, scWaveFormat* wave)
    {
        Module1.InitWaveFormat(wave);
        return Module1.ReadFile(wave, Module1.ToAnsiString(path));
    }

    [Fact]
    public void ReadsAWaveAndRefusesOthers()
    {
        scWaveFormat wave;
        // 1500 frames at 1000 Hz is 1.5 s. Index 2999 is the right channel of frame 1499, so it
        // holds -1499.
        Assert.Equal(0, Read(WriteWave("read.wav", 2, 16, Stereo(1500)), &wave));
        Assert.Equal(2, Module1.GetChannelCount(&wave));
        Assert.Equal(1500, Module1.GetSampleCount(&wave));
        Assert.Equal(1.5, Module1.GetLengthSeconds(&wave));
        Assert.Equal(-1499, ((short*)wave.data)[2999]);
        string text = Path.Combine(Path.GetTempPath(), "text.wav");
        File.WriteAllText(text, "not a wave file at all");
        Assert.NotEqual(0, Read(Path.Combine(Path.GetTempPath(), "missing.wav"), &wave));
        Assert.NotEqual(0, Read(text, &wave));
    }

    [Fact]
    public void VolumeRangeCoversEachChannelOfTheWindow()
    {
        scWaveFormat wave;
        int min, max;
        Read(WriteWave("range.wav", 2, 16, Stereo(1000)), &wave);
        // The window from 0.1 to 0.3 s covers frames 100 through 299, so the end is exclusive.
        // Channel 1 mirrors these values with opposite signs.
        Module1.GetVolumeRange(&wave, 0.1, 0.2, 0, &min, &max);
        Assert.Equal(100, min);
        Assert.Equal(299, max);
        Module1.GetVolumeRange(&wave, 0.1, 0.2, 1, &min, &max);
        Assert.Equal(-299, min);
        Assert.Equal(-100, max);
        // A window starting past the 1 s file reports 0 for both min and max.
        Module1.GetVolumeRange(&wave, 2, 0.2, 0, &min, &max);
        Assert.Equal(0, min);
        Assert.Equal(0, max);
        // Unsigned 8-bit samples of 128 read as a volume of 0, so 8-bit data is centred on 128.
        Read(WriteWave("silence.wav", 1, 8, new int[] { 128, 128, 128 }), &wave);
        Module1.GetVolumeRange(&wave, 0, 1, 0, &min, &max);
        Assert.Equal(0, min);
        Assert.Equal(0, max);
    }

    [Fact]
    public void WrittenWaveReadsBackTheSame()
    {
        scWaveFormat wave;
        scWaveFormat copy;
        Read(WriteWave("write.wav", 2, 16, Stereo(700)), &wave);
        string path = Path.Combine(Path.GetTempPath(), "written.wav");
        Assert.Equal(0, Module1.WriteFile(&wave, Module1.ToAnsiString(path)));
        // 700 frames × 4 bytes = 2800 data bytes after a 44-byte header, which shows the LIST
        // chunk is not written.
        Assert.Equal(44 + 2800, new FileInfo(path).Length);
        Assert.Equal(0, Read(path, &copy));
        Assert.Equal(wave.frame_num, copy.frame_num);
        Assert.Equal(wave.data_size, copy.data_size);
        Assert.Equal(wave.samples_per_sec, copy.samples_per_sec);
        for (int i = 0; i < 2800; i++)
        {
            Assert.Equal(wave.data[i], copy.data[i]);
        }
    }

    [Fact]
    public void ArgumentsQuoteTheTrim()
    {
        Assert.Equal("\"in.wav\" \"out.wav\" \"1.5\" \"2\"", Module1.BuildQuotedArguments("in.wav", "out.wav", 1.5, 2));
        Assert.Equal("\"in.wav\",\"out.wav\",1.5,2", Module1.BuildCommaArguments("in.wav", "out.wav", 1.5, 2));
    }

    [Fact]
    public void TrimWritesTheSegment()
    {
        string input = WriteWave("trim.wav", 2, 16, Stereo(1000));
        string output = Path.Combine(Path.GetTempPath(), "trimmed.wav");
        scWaveFormat wave;
        // A start of 0.25 with length 0.5 selects frames 250 to 749, which is 500 frames beginning
        // with 250/-250.
        Assert.Equal(0, scTrimWave.Form1.Trim(new WAVE_TRIM_INFO(input, output, 0.25, 0.5)));
        Assert.Equal(0, Read(output, &wave));
        Assert.Equal(500, wave.frame_num);
        Assert.Equal(250, ((short*)wave.data)[0]);
        Assert.Equal(-250, ((short*)wave.data)[1]);
        // The end, 5.9 s, is clamped to the 1000-frame file, leaving frames 900 to 999.
        Assert.Equal(0, scTrimWave.Form1.Trim(new WAVE_TRIM_INFO(input, output, 0.9, 5)));
        Read(output, &wave);
        Assert.Equal(100, wave.frame_num);
        // The output is deleted first so the final assertion shows that a trim from a missing
        // input leaves no output file.
        File.Delete(output);
        Assert.NotEqual(0, scTrimWave.Form1.Trim(new WAVE_TRIM_INFO(input + ".missing", output, 0, 1)));
        Assert.False(File.Exists(output));
    }
}
