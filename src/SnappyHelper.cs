/*
 * Compresses and decompresses files with the Snappy library and loads Unity asset bundles from
 * them. Whole-buffer methods run SnappyCodec over complete byte arrays. The overloads taking
 * bufferSize stream through SnappyStream in chunks and pair with each other. CreateFromType uses
 * the whole-buffer UnCompressToMemory for its Memory load type. The whole-buffer paths clear their
 * array references and then call GC.Collect so the large buffers are reclaimed at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Snappy;

public static class SnappyHelper
{
  /// <summary>
  /// Reads all of openPath into memory and compresses it as one block. It then writes the result to
  /// exportPath, replacing any existing file, and returns true once written.
  /// </summary>
  public static bool CompressWriteToFile(string openPath, string exportPath)
  {
    byte[] bits = File.ReadAllBytes(openPath);
    if (bits == null)
    return false;

    byte[] compressedBytes = SnappyCodec.Compress(bits);
    bits = null;
    if (compressedBytes == null)
    return false;

    File.WriteAllBytes(exportPath, compressedBytes);
    compressedBytes = null;

    // Collecting after the references are cleared lowers peak memory before returning, at the cost
    // of a full GC pause on every call.
    System.GC.Collect();

    return true;
  }

  /// <summary>
  /// Fragments are concatenated in list order and decompressed as one Snappy block. They must
  /// therefore be consecutive pieces of a single compressed buffer. Returns the written file's
  /// length in bytes, cast to int.
  /// </summary>
  public static int UnCompressWriteToFile(List<byte[]> fragments, string writePath)
  {
    int length = 0;
    MemoryStream ms = new MemoryStream();
    for (int step = 0; step < fragments.Count; ++step)
    {
      byte[] mergedBytes = fragments[step];
      ms.Write(mergedBytes, 0, mergedBytes.Length);
    }
    // Writing leaves the position at the end, so without this rewind the Read below would copy no
    // bytes.
    ms.Seek(0, SeekOrigin.Begin);

    // FileMode.Create truncates any existing file at writePath.
    using (FileStream fileStream = File.Open(writePath, FileMode.Create, FileAccess.Write))
    {
      using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
      {
        byte[] bits = new byte[ms.Length];
        ms.Read(bits, 0, bits.Length);

        byte[] uncompressedBytes = SnappyCodec.Uncompress(bits);
        bits = null;

        binaryWriter.Write(uncompressedBytes);
        length = (int)binaryWriter.BaseStream.Length;

        uncompressedBytes = null;
      }
    }
    ms.Close();
    ms = null;

    System.GC.Collect();
    return length;
  }

  /// <summary>
  /// Reads the whole file and decompresses it in one call. If Uncompress returns null, it logs and
  /// returns null.
  /// </summary>
  public static byte[] UnCompressToMemory(string path)
  {
    byte[] compressedBytes = null;
    byte[] uncompressedBytes = null;

    compressedBytes = File.ReadAllBytes(path);
    if (compressedBytes == null)
    {
      Debug.Log(string.Format("Not Read File[{0}]", path));
      return null;
    }

    uncompressedBytes = SnappyCodec.Uncompress(compressedBytes);
    compressedBytes = null;
    if (uncompressedBytes == null)
    {
      Debug.Log(string.Format("Failed To Uncompress[{0}]", path));
    }

    System.GC.Collect();
    return uncompressedBytes;
  }

  /// <summary>
  /// Streams openPath in chunks of bufferSize bytes, so only one chunk is held at a time.
  /// bufferSize must be above zero or index never advances. The last chunk may be shorter: 10 bytes
  /// with bufferSize 4 give chunks of 4, 4 and 2.
  /// </summary>
  public static void CompressWriteToFile(string openPath, string writePath, int bufferSize)
  {
    using (FileStream stream1 = File.Open(openPath, FileMode.Open, FileAccess.Read))
    {
      using (BinaryReader binaryReader = new BinaryReader(stream1))
      {
        using (FileStream fileStream = File.Open(writePath, FileMode.Create, FileAccess.Write))
        {
          using (SnappyStream inputBuffSm = new SnappyStream((Stream)fileStream, CompressionMode.Compress))
          {
            for (int index = 0, bitLength = (int)binaryReader.BaseStream.Length; index < bitLength; index += bufferSize)
            {
              byte[] chunk = binaryReader.ReadBytes(bufferSize);
              inputBuffSm.Write(chunk, 0, chunk.Length);
            }
          }
        }
      }
    }
  }


  /// <summary>
  /// Reads the decompressing stream in bufferSize blocks until Read returns 0, then collects the
  /// output. ToArray then yields exactly the bytes written.
  /// </summary>
  public static byte[] UnCompressToMemory(string path, int bufferSize)
  {
    byte[] uncompressedBytes = null;
    using (MemoryStream memoryStream = new MemoryStream())
    {
      using (FileStream inputStream = File.Open(path, FileMode.Open, FileAccess.Read))
      {
        using (SnappyStream snappyStream = new SnappyStream((Stream)inputStream, CompressionMode.Decompress))
        {
          int readCount = 0;
          byte[] buffer = new byte[bufferSize];
          while ((readCount = snappyStream.Read(buffer, 0, buffer.Length)) > 0)
            memoryStream.Write(buffer, 0, readCount);
          uncompressedBytes = memoryStream.ToArray();
        }
      }
    }
    return uncompressedBytes;
  }

  /// <summary>
  /// Loads an asset bundle either from a decompressed ".z" file held in memory or directly from the
  /// file. It logs available memory and elapsed time around the load.
  /// </summary>
  public static AssetBundle CreateFromType(AssetBundleManager.E_BundleLoadType type, string filepath)
  {
    PlatformScript.MemoryInfo before_memoryInfo = PlatformScript.GetMemoryInfo();
    // Dividing by 1048576, the number of bytes in a MiB, logs megabytes. Despite its name,
    // usedMemory_before holds the available-memory reading.
    float usedMemory_before = System.Convert.ToSingle(before_memoryInfo.availMem / 1048576);
    Debug.Log(string.Format("->Start Snappy Load Bundle : LoadType From [{0}], Name [{1}]", type.ToString(), Path.GetFileName(filepath)));
    Debug.Log(string.Format("Memory in use before => TotalMemory[{0}] MB, AvailMemory[{1}] MB, IsLowMem[{2}]",
                            (before_memoryInfo.totalMem / 1048576).ToString(), usedMemory_before.ToString(), before_memoryInfo.lowMemory));

    AssetBundle ab = null; //assetbundle

    float currentTime = Time.realtimeSinceStartup;
    if (type == AssetBundleManager.E_BundleLoadType.Memory)
    {
      // Only Memory mode appends ".z"; File mode opens the path as given.
      filepath = filepath + ".z";
      byte[] decompressedBytes = UnCompressToMemory(filepath);
      if (decompressedBytes == null)
      {
        Debug.Log(string.Format("Failed To UnCompressToMemory [{0}]", filepath));
        // Returns null early, skipping the after-load log.
        return ab;
      }

      ab = AssetBundle.CreateFromMemoryImmediate(decompressedBytes);
      decompressedBytes = null;
      System.GC.Collect();
    }
    else if (type == AssetBundleManager.E_BundleLoadType.File)
    {
      // Any other load type leaves ab null, but the timing and memory logs still run.
      ab = AssetBundle.CreateFromFile(filepath);
    }

    float dTime = Time.realtimeSinceStartup - currentTime;
    PlatformScript.MemoryInfo after_memoryInfo = PlatformScript.GetMemoryInfo();
    float usedMemory_after = System.Convert.ToSingle(after_memoryInfo.availMem / 1048576);
    Debug.Log(string.Format("Memory in use after => TotalMemory[{0}] MB, AvailMemory[{1}] MB, CompleteTime[{2}]  IsLowMem[{3}]",
                            (after_memoryInfo.totalMem / 1048576).ToString(), usedMemory_after.ToString(), dTime, after_memoryInfo.lowMemory));
    Debug.Log(string.Format("<-End Load Bundle Name [{0}]", Path.GetFileName(filepath)));

    return ab;
  }
}
