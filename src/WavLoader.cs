/*
 * Reads a WAV file fully into memory, checks the RIFF/WAVE header, walks its chunks for the format
 * fields and the sample data, and builds a Unity AudioClip from 16-bit samples converted to
 * floats. Every rejection or exception is logged as a warning and returns null, so callers only
 * need a null check.
 */
using System;
using System.IO;
using UnityEngine;

namespace MyCoolMod
{
    public static class WavLoader
    {
        public static AudioClip LoadWav(string path)
        {
            try
            {
                byte[] data = File.ReadAllBytes(path);

                bool isRiff = data.Length >= 12 &&
                              data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F' &&
                              data[8] == 'W' && data[9] == 'A' && data[10] == 'V' && data[11] == 'E';
                if (!isRiff)
                {
                    Debug.LogWarning($"[Рог Хеймдалля] {Path.GetFileName(path)}: не RIFF/WAVE файл.");
                    return null;
                }

                int channels = 0, sampleRate = 0, bitsPerSample = 0;
                int dataOffset = -1, dataSize = 0;

                int pos = 12;
                // Each chunk is an 8-byte header (a 4-byte id and a 4-byte size) followed by its
                // content, and the walk stops when fewer than 8 bytes remain.
                while (pos + 8 <= data.Length)
                {
                    char c0 = (char)data[pos], c1 = (char)data[pos + 1], c2 = (char)data[pos + 2], c3 = (char)data[pos + 3];
                    int chunkSize = BitConverter.ToInt32(data, pos + 4);
                    int content = pos + 8;

                    bool isFmt  = c0 == 'f' && c1 == 'm' && c2 == 't' && c3 == ' ';
                    bool isData = c0 == 'd' && c1 == 'a' && c2 == 't' && c3 == 'a';

                    // Channels, sample rate and bit depth sit at offsets 2, 4 and 14 of the fmt
                    // content, and a fmt chunk with fewer than 16 bytes available is ignored.
                    if (isFmt && content + 16 <= data.Length)
                    {
                        channels      = BitConverter.ToInt16(data, content + 2);
                        sampleRate    = BitConverter.ToInt32(data, content + 4);
                        bitsPerSample = BitConverter.ToInt16(data, content + 14);
                    }
                    else if (isData)
                    {
                        dataOffset = content;
                        dataSize   = chunkSize;
                    }

                    // A negative size would move pos backwards and loop forever, so the walk stops
                    // there.
                    if (chunkSize < 0) break;
                    // For example, a 7-byte chunk at offset 12 puts the next header at 12 + 8 + 7
                    // + 1 = 28.
                    pos = content + chunkSize + (chunkSize % 2); // chunk выровнен по 2 байта
                }

                // Requires a data chunk and a positive channel count and sample rate; without a
                // fmt chunk both stay zero and the file is rejected.
                if (dataOffset < 0 || channels <= 0 || sampleRate <= 0)
                {
                    Debug.LogWarning($"[Рог Хеймдалля] {Path.GetFileName(path)}: не найден корректный chunk 'fmt ' или 'data'.");
                    return null;
                }

                if (bitsPerSample != 16)
                {
                    Debug.LogWarning($"[Рог Хеймдалля] {Path.GetFileName(path)}: поддерживается только 16-bit PCM, а тут {bitsPerSample}-bit. Файл пропущен.");
                    return null;
                }

                // A truncated file keeps only the sample bytes actually present.
                if (dataOffset + dataSize > data.Length) dataSize = data.Length - dataOffset;
                int sampleCount = dataSize / 2; // 2 байта на 16-битный сэмпл
                if (sampleCount <= 0)
                {
                    Debug.LogWarning($"[Рог Хеймдалля] {Path.GetFileName(path)}: пустой data-chunk.");
                    return null;
                }

                float[] samples = new float[sampleCount];
                for (int i = 0; i < sampleCount; i++)
                {
                    short s = BitConverter.ToInt16(data, dataOffset + i * 2);
                    samples[i] = s / 32768f; // нормализация в диапазон [-1, 1)
                }

                // Length is given in frames per channel: 88200 data bytes give 44100 samples,
                // which is 22050 frames in stereo, and integer division drops an odd leftover
                // sample.
                AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), sampleCount / channels, channels, sampleRate, false);
                clip.SetData(samples, 0);
                return clip;
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[Рог Хеймдалля] Не удалось загрузить {Path.GetFileName(path)}: {ex.Message}");
                return null;
            }
        }
    }
}
