using System.Runtime.InteropServices;

// WAV header as it stands in a canonical file, then the sample data and its frame count
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal unsafe struct scWaveFormat
{
    /// <summary>
    /// Pack = 1 keeps the first 44 bytes in file order, so the header is read and written directly.
    /// </summary>
    public uint riff_id;
    public uint riff_size;
    public uint wave_id;
    public uint fmt_id;
    public uint fmt_size;
    public ushort format_tag;
    public ushort channels;
    public uint samples_per_sec;
    public uint bytes_per_sec;
    public ushort block_align;
    public ushort bits_per_sample;
    public uint data_id;
    public uint data_size;
    /// <summary>
    /// Not part of the header; only the first 44 bytes are written.
    /// </summary>
    public sbyte* data;
    public int frame_num;
}

// the C runtime's FILE
internal struct _iobuf
{
}

internal struct _MY_NULL_CLASS_
{
}
