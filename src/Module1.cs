/*
 * Binds C runtime memory, clock and file functions through P/Invoke, starts the Windows Forms
 * application, and supplies helpers that work on unmanaged scWaveFormat records. A record is set
 * up with ConstructWaveFormat and can then be filled by ReadWaveFile; the length, sample-count and
 * volume helpers read its fields. GetVolumeRange turns a time window into frame and sample counts,
 * clamps it to the loaded data, and hands off to FindMinMax16 or FindMinMax8 depending on bit
 * depth. The two string builders format file names and a time window as argument text in two
 * layouts.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

internal partial class Module1
{
    /// <summary>
    /// Each import binds a C runtime export with the cdecl convention. The _iobuf pointers that
    /// fopen returns are the handles that fseek, fread, fwrite and fclose take.
    /// </summary>
    [DllImport("MSVCR90.dll", EntryPoint = "clock", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int clock();

    [DllImport("MSVCR90.dll", EntryPoint = "??3@YAXPAX@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);

    [DllImport("MSVCR90.dll", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* p0);

    [DllImport("MSVCR90.dll", EntryPoint = "??2@YAPAXI@Z", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint p0);

    [DllImport("MSVCR90.dll", EntryPoint = "fclose", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fclose(_iobuf* p0);

    [DllImport("MSVCR90.dll", EntryPoint = "fseek", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fseek(_iobuf* p0, int p1, int p2);

    [DllImport("MSVCR90.dll", EntryPoint = "fwrite", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);

    [DllImport("MSVCR90.dll", EntryPoint = "fread", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint fread(void* p0, uint p1, uint p2, _iobuf* p3);

    [DllImport("MSVCR90.dll", EntryPoint = "fopen", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);

    /// <summary>
    /// FixedAddressValueType keeps this static struct at one address, so a pointer taken to it
    /// stays valid for the NullAs helpers below.
    /// </summary>
    [FixedAddressValueType]
    internal static global::_MY_NULL_CLASS_ myNull;

    internal static unsafe int GetChannelCount(global::scWaveFormat* wave)
    {
        return wave->channels;
    }

    /// <summary>
    /// Marshal.StringToHGlobalAnsi encodes the text with the system ANSI code page into HGlobal
    /// memory. That block is not released here, so it outlives this call.
    /// </summary>
    internal static unsafe sbyte* ToAnsiString(string str)
    {
        IntPtr intPtr = Marshal.StringToHGlobalAnsi(str);
        void* ptr = intPtr.ToPointer();
        sbyte* result = (sbyte*)ptr;
        return result;
    }

    /// <summary>
    /// Every value is wrapped in double quotes and separated by spaces. For example, a.wav, b.wav,
    /// 1.5 and 2 give "a.wav" "b.wav" "1.5" "2". The doubles are formatted by their ToString under
    /// the current culture.
    /// </summary>
    internal static string BuildQuotedArguments(string arg_input, string arg_output, double arg_start_sec, double arg_length_sec)
    {
        string result = null;
        result = string.Concat(new object[]
        {
            string.Concat(new object[]
            {
                string.Concat(new object[]
                {
                    string.Concat(new object[]
                    {
                        "\"" + arg_input,
                        "\" \"",
                        arg_output,
                        "\" \"",
                        arg_start_sec
                    }),
                    "\" \""
                }),
                arg_length_sec,
                "\""
            })
        });
        return result;
    }

    /// <summary>
    /// Only the two file names are quoted, and commas join all four values. For example, a.wav,
    /// b.wav, 1.5 and 2 give "a.wav","b.wav",1.5,2.
    /// </summary>
    internal static string BuildCommaArguments(string arg_input, string arg_output, double arg_start_sec, double arg_length_sec)
    {
        string result = null;
        result = string.Concat(new object[]
        {
            string.Concat(new object[]
            {
                string.Concat(new object[]
                {
                    string.Concat(new object[]
                    {
                        "\"" + arg_input,
                        "\",\"",
                        arg_output,
                        "\","
                    }),
                    arg_start_sec
                }),
                ","
            }),
            arg_length_sec
        });
        return result;
    }

    /// <summary>
    /// Windows Forms needs a single-threaded apartment. The exit code is 0 when the form closes
    /// normally. It stays -1 when an exception escapes Application.Run, after its message has been
    /// shown.
    /// </summary>
    [STAThread]
    internal static int Main(string[] args)
    {
        int result = 0;
        Exception ex = null;
        int exitCode = -1;
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        try
        {
            Application.Run(new scTrimWave.Form1());
            exitCode = 0;
        }
        catch (Exception caught)
        {
            ex = caught;
            MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
        }
        result = exitCode;
        return result;
    }

    internal static unsafe global::scWaveFormat* InitWaveFormat(global::scWaveFormat* wave)
    {
        ConstructWaveFormat(wave);
        return wave;
    }

    /// <summary>
    /// The result of ReadWaveFile is discarded, so this overload gives no sign that the read
    /// failed. The same pointer is returned for chaining.
    /// </summary>
    internal static unsafe global::scWaveFormat* InitWaveFormat(global::scWaveFormat* wave, sbyte* arg_wavefilename)
    {
        ConstructWaveFormat(wave);
        ReadWaveFile(wave, arg_wavefilename);
        return wave;
    }

    internal static unsafe int GetSampleCount(global::scWaveFormat* wave)
    {
        return wave->frame_num;
    }

    internal static unsafe double GetLengthSeconds(global::scWaveFormat* wave)
    {
        // Length is frames divided by rate. For example, 88200 frames at 44100 samples per second
        // give 2.0 seconds.
        return (double)wave->frame_num / wave->samples_per_sec;
    }

    /// <summary>
    /// Mono data, or a channel index outside the data, always uses channel 0. The method returns 0
    /// on every path, and the results come back only through the two pointers.
    /// </summary>
    internal static unsafe int GetVolumeRange(global::scWaveFormat* wave, double arg_start_sec, double arg_length_sec, int arg_channel, int* arg_vol_min, int* arg_vol_max)
    {
        int channel;
        if (wave->channels < 2)
        {
            channel = 0;
        }
        else
        {
            channel = arg_channel;
        }
        // Seconds are rounded to the nearest frame. sampleNum counts interleaved samples across
        // all channels. For example, at 44100 Hz stereo, a start of 1.0 s and a length of 0.5 s
        // give offset 44100 and sampleNum 22050 × 2 = 44100.
        int arg_offset_num = (int)(arg_start_sec * wave->samples_per_sec + 0.5);
        int sampleNum = (int)(arg_length_sec * wave->samples_per_sec + 0.5) * wave->channels;
        int channelNum = wave->channels;
        int frameNum = wave->frame_num;
        if (frameNum < 0)
        {
            frameNum = 0;
        }
        if (channel < 0 || channel >= channelNum)
        {
            channel = 0;
        }
        if (arg_offset_num < 0)
        {
            arg_offset_num = 0;
        }
        if (arg_offset_num > frameNum)
        {
            arg_offset_num = frameNum;
        }
        // The multiplication is done in long so that a large frame count times the channel count
        // cannot overflow int before the cap is applied.
        long remaining = (long)(frameNum - arg_offset_num) * channelNum;
        if (sampleNum > remaining)
        {
            sampleNum = (int)remaining;
        }
        // When the clamped window holds no sample of the chosen channel, both results are set to
        // zero instead of calling the scanners. This also covers a negative length or a start at
        // the end of the data. The scanners read their first sample before checking any bounds.
        if (sampleNum <= channel)
        {
            *arg_vol_min = 0;
            *arg_vol_max = 0;
            return 0;
        }
        // Any bit depth other than 16 is treated as 8-bit data.
        if (wave->bits_per_sample == 16)
        {
            FindMinMax16(wave->data, sampleNum, arg_offset_num, channel, wave->channels, arg_vol_min, arg_vol_max);
        }
        else
        {
            FindMinMax8(wave->data, sampleNum, arg_offset_num, channel, wave->channels, arg_vol_min, arg_vol_max);
        }
        return 0;
    }

    internal static unsafe int WriteFile(global::scWaveFormat* wave, sbyte* arg_wavefilename)
    {
        return WriteWaveFile(wave, arg_wavefilename);
    }

    internal static unsafe int ReadFile(global::scWaveFormat* wave, sbyte* arg_wavefilename)
    {
        return ReadWaveFile(wave, arg_wavefilename);
    }

    internal static unsafe sbyte* NullAsString(global::_MY_NULL_CLASS_* self)
    {
        sbyte* value = null;
        return value;
    }

    internal static unsafe global::_iobuf* NullAsFile(global::_MY_NULL_CLASS_* self)
    {
        global::_iobuf* value = null;
        return value;
    }

    /// <summary>
    /// The pointer skips offset frames of channel-count 16-bit samples. The index then starts at
    /// the chosen channel and steps by the channel count, so only that channel's values among the
    /// first arg_smp_num interleaved samples are compared.
    /// </summary>
    internal static unsafe void FindMinMax16(sbyte* arg_wave_buf, int arg_smp_num, int arg_offset_num, int arg_channel_id, int arg_channel_num, int* arg_min, int* arg_max)
    {
        int i = arg_channel_id;
        short* ptr = (short*)(arg_wave_buf + arg_offset_num * arg_channel_num * 2);
        int max = ptr[arg_channel_id];
        int min = max;
        while (i < arg_smp_num)
        {
            if (ptr[i] > max)
            {
                max = ptr[i];
            }
            if (ptr[i] < min)
            {
                min = ptr[i];
            }
            i += arg_channel_num;
        }
        *arg_min = min;
        *arg_max = max;
    }

    /// <summary>
    /// This walks the data the same way as FindMinMax16, but over single bytes. The caller must
    /// make sure at least one sample of the channel is in range.
    /// </summary>
    internal static unsafe void FindMinMax8(sbyte* arg_wave_buf, int arg_smp_num, int arg_offset_num, int arg_channel_id, int arg_channel_num, int* arg_min, int* arg_max)
    {
        int i = arg_channel_id;
        byte* ptr = (byte*)arg_wave_buf + arg_offset_num * arg_channel_num;
        int max = ptr[arg_channel_id];
        int min = max;
        while (i < arg_smp_num)
        {
            if (ptr[i] > max)
            {
                max = ptr[i];
            }
            if (ptr[i] < min)
            {
                min = ptr[i];
            }
            i += arg_channel_num;
        }
        // 8-bit samples are unsigned and centred on 128, so they are shifted and scaled to the
        // signed 16-bit range. Byte 0 becomes -32768, 128 becomes 0, and 255 becomes 32512.
        min = (min - 128) * 256;
        max = (max - 128) * 256;
        *arg_min = min;
        *arg_max = max;
    }

    /// <summary>
    /// Like NullAsString and NullAsFile, this ignores self and returns a null pointer of its own
    /// type.
    /// </summary>
    internal static unsafe global::scWaveFormat* NullAsWaveFormat(global::_MY_NULL_CLASS_* self)
    {
        global::scWaveFormat* value = null;
        return value;
    }
}
