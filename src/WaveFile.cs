internal partial class Module1
{
    /// <summary>
    /// Zeroes every field, including the data pointer, so no buffer is referenced.
    /// </summary>
    internal static unsafe void ConstructWaveFormat(global::scWaveFormat* wave)
    {
        *wave = new global::scWaveFormat();
    }

    /// <summary>
    /// Returns 0 on success and 1 if the file cannot be opened. It returns 2 if there is no
    /// RIFF/WAVE header, if it finds no "fmt " chunk of at least 16 bytes together with a "data"
    /// chunk, or if block_align is 0. Chunks may come in any order, and unknown ones are skipped.
    /// </summary>
    internal static unsafe int ReadWaveFile(global::scWaveFormat* wave, sbyte* arg_wavefilename)
    {
        uint* chunk = stackalloc uint[2];
        int found = 0;
        fixed (global::_MY_NULL_CLASS_* nul = &myNull)
        {
            global::_iobuf* fp = fopen(arg_wavefilename, ToAnsiString("rb"));
            if (fp == NullAsFile(nul))
            {
                return 1;
            }
            // "RIFF" size "WAVE"
            if (fread(wave, 12, 1, fp) == 1 && wave->riff_id == 0x46464952 && wave->wave_id == 0x45564157)
            {
                while (fread(chunk, 8, 1, fp) == 1)
                {
                    // RIFF chunks are padded to an even length, so a 3-byte chunk skips 4.
                    uint skip = chunk[1] + (chunk[1] & 1);
                    if (chunk[0] == 0x20746d66 && chunk[1] >= 16)
                    {
                        // "fmt "
                        wave->fmt_id = chunk[0];
                        // Only the 16 basic fmt bytes are kept; any extension bytes are skipped
                        // through `skip`.
                        wave->fmt_size = 16;
                        fread(&wave->format_tag, 16, 1, fp);
                        skip -= 16;
                        found |= 1;
                    }
                    else if (chunk[0] == 0x61746164)
                    {
                        // "data"
                        delete(wave->data);
                        wave->data_id = chunk[0];
                        // The delete above releases a buffer from an earlier data chunk before
                        // this allocation replaces the pointer.
                        wave->data = (sbyte*)@new(chunk[1]);
                        // data_size is the number of bytes actually read, so a truncated file
                        // yields shorter data, and the seek below covers only the remainder.
                        wave->data_size = fread(wave->data, 1, chunk[1], fp);
                        skip -= wave->data_size;
                        found |= 2;
                    }
                    // Origin 1 is SEEK_CUR, a seek relative to the current position.
                    fseek(fp, (int)skip, 1);
                }
            }
            fclose(fp);
        }
        if (found != 3 || wave->block_align == 0)
        {
            return 2;
        }
        // For example, 2800 bytes with a block_align of 4 gives 700 frames.
        wave->frame_num = (int)(wave->data_size / wave->block_align);
        return 0;
    }

    internal static unsafe int WriteWaveFile(global::scWaveFormat* wave, sbyte* arg_wavefilename)
    {
        // The header is built in a copy so the caller's struct stays unchanged. Its first 44
        // packed bytes form the canonical header.
        global::scWaveFormat header = *wave;
        header.fmt_size = 16;
        // Sized from frame_num rather than the stored data_size, so a narrowed Trim writes only
        // the selected frames.
        header.data_size = (uint)(wave->frame_num * wave->block_align);
        header.riff_size = 36 + header.data_size;
        fixed (global::_MY_NULL_CLASS_* nul = &myNull)
        {
            global::_iobuf* fp = fopen(arg_wavefilename, ToAnsiString("wb"));
            if (fp == NullAsFile(nul))
            {
                return 1;
            }
            bool written = fwrite(&header, 44, 1, fp) == 1 && fwrite(wave->data, 1, header.data_size, fp) == header.data_size;
            // fclose is checked too, because buffered data may fail to flush on close.
            if (fclose(fp) != 0 || !written)
            {
                return 2;
            }
        }
        return 0;
    }
}
