/*
 * A disk-backed list that keeps each element as a block in body.dat, written and read through an
 * IFormatter, while an in-memory head list holds each element's block position in list order. On
 * construction the head is read from head.dat as 8-byte values, or a new body is created when
 * head.dat is absent. Reads fetch the block at the element's position and deserialize it, and
 * writes allocate, reuse or release blocks through the space manager and set the dirty flag. Flush
 * writes the head back and flushes the manager and directory, and Close runs Flush before closing
 * both. Most members lock on the instance, which SyncRoot also returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Syrenor.SpaceManagement;
using Syrenor.IO;
using System.IO;
using Syrenor.Helpers;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Syrenor.Collections
{
  internal class BigListCore : IBigList
  {
    private const string vHeadFileName = "head.dat";
    private const string vBodyFileName = "body.dat";
    /// <summary>
    /// Element i of the list lives at body position vHead[i]; reordering the list only moves these
    /// positions, never the body data.
    /// </summary>
    private IList<long> vHead;
    private IDirectory vDirectory;
    private Stream vBody;
    private ISpaceManager vManager;
    private IFormatter vFormatter;
    /// <summary>
    /// Set by every mutation; Flush rewrites head.dat only while this is true.
    /// </summary>
    private bool vDirty;

    public BigListCore(IDirectory dir, IFormatter formatter)
    {
      vDirectory = dir;
      vFormatter = formatter;

      if(vDirectory.Exists(vHeadFileName))
      {
        using(Stream vStream = vDirectory.Open(vHeadFileName))
        {
          // Presized from the file length, e.g. a 40-byte head.dat gives room for 5 positions.
          vHead = new List<long>((int)(vStream.Length / 8));

          byte[] vBuffer = new byte[8];
          // The loop stops at the first read returning fewer than 8 bytes, so a trailing partial
          // record is dropped.
          while(vStream.Read(vBuffer, 0, 8) == 8)
            vHead.Add(BitConverter.ToInt64(vBuffer, 0));
        }
        vBody = vDirectory.Open(vBodyFileName);
        vManager = new SimpleTag(vBody);
      }
      else
      {
        vHead = new List<long>();
        vBody = vDirectory.New(vBodyFileName);
        vManager = new SimpleTag(vBody);
        // Marked dirty so the first Flush writes a head.dat even if nothing is added.
        vDirty = true;
      }
    }

    public BigListCore(IDirectory dir)
      : this(dir, new BinaryFormatter())
    { }

    public BigListCore(IDirectory dir, ICollection array, IFormatter formatter)
      : this(dir, formatter)
    {
      foreach(object item in array)
        Add(item);
    }

    public BigListCore(IDirectory dir, ICollection array)
      : this(dir, array, new BinaryFormatter())
    { }

    public void AddRange(ICollection array)
    {
      foreach(object item in array)
        Add(item);
    }

    /// <summary>
    /// Unlike the indexer, this rejects out-of-range indexes and deserializes with the caller's
    /// formatter.
    /// </summary>
    public object Get(int index, IFormatter formatter)
    {
      lock(this)
      {
        if(index < 0)
          throw new ArgumentOutOfRangeException("index");

        if(index >= vHead.Count)
          throw new ArgumentOutOfRangeException("index");

        byte[] vData = vManager.GetBlock(vHead[index]).GetData();
        // A zero-length block is how the indexer setter stores null.
        if(vData.Length > 0)
          return ObjectConverter.BytesToObject(vData, formatter);
        else
          return null;
      }
    }

    public void Flush()
    {
      lock(this)
      {
        if(vDirty)
        {
          // The head is written before the manager and directory are flushed, and always disposed
          // even if a write fails.
          Stream fs = vDirectory.New(vHeadFileName, true);
          try
          {
            foreach(long item in vHead)
              fs.Write(BitConverter.GetBytes(item), 0, 8);
          }
          finally
          {
            fs.Dispose();
          }
          vManager.Flush();
          vDirectory.Flush();
          vDirty = false;
        }
      }
    }

    public void Close()
    {
      Flush();
      vManager.Close();
      vDirectory.Close();
    }

    #region IBigList Members

    public object[] ToArray()
    {
      object[] vArray = new object[Count];
      CopyTo(vArray, 0);
      return vArray;
    }

    public List<TOutput> ConvertTo<TOutput>()
    {
      List<TOutput> vArray = new List<TOutput>(Count);
      foreach(object item in this)
        vArray.Add((TOutput)item);

      return vArray;
    }

    #endregion

    #region IList Members

    /// <summary>
    /// Inserting at Count appends, so the returned index is the new last one, e.g. 0 for an empty
    /// list.
    /// </summary>
    public int Add(object value)
    {
      lock(this)
      {
        vDirty = true;
        Insert(Count, value);

        return Count - 1;
      }
    }

    public void Clear()
    {
      lock(this)
      {
        vManager.Clear();
        vHead.Clear();
        vDirty = true;
      }
    }

    public bool Contains(object value)
    {
      lock(this)
      {
        return (IndexOf(value) != -1);
      }
    }

    /// <summary>
    /// Each element is deserialized and compared with Equals, so the search is linear; null matches
    /// a stored null.
    /// </summary>
    public int IndexOf(object value)
    {
      lock(this)
      {
        for(int vIndex = 0; vIndex < vHead.Count; vIndex++)
          if(Equals(value, this[vIndex]))
            return vIndex;
      }
      return -1;
    }

    /// <summary>
    /// The block is sized to exactly the serialized length, and only the head shifts to make room
    /// at the index.
    /// </summary>
    public void Insert(int index, object value)
    {
      lock(this)
      {
        byte[] vData = ObjectConverter.ObjectToBytes(value, vFormatter);
        ISpaceBlock vBlock = vManager.Allocate(vData.Length);
        vBlock.SetData(vData);
        vHead.Insert(index, vBlock.Position);
        vDirty = true;
      }
    }

    public bool IsFixedSize
    {
      get { return false; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    public void Remove(object value)
    {
      lock(this)
      {
        int vIndex = IndexOf(value);
        if(vIndex != -1)
        {
          RemoveAt(vIndex);
          vDirty = true;
        }
      }
    }

    public void RemoveAt(int index)
    {
      lock(this)
      {
        // Looking up vHead[index] first means an invalid index throws before anything is released.
        vManager.Release(vHead[index]);
        vHead.RemoveAt(index);
        vDirty = true;
      }
    }

    public object this[int index]
    {
      get
      {
        lock(this)
        {
          // An index at or past Count yields null instead of throwing; a negative index still
          // throws from vHead.
          if(index >= vHead.Count)
            return null;

          byte[] vData = vManager.GetBlock(vHead[index]).GetData();
          if(vData.Length > 0)
            return ObjectConverter.BytesToObject(vData, vFormatter);
          else
            return null;
        }
      }
      set
      {
        lock(this)
        {
          // Null is kept as empty data in the existing block, so its position is unchanged.
          if(value == null)
          {
            ISpaceBlock vBlock = vManager.GetBlock(vHead[index]);
            vBlock.SetData(new byte[0]);
          }
          else
          {
            byte[] vData = ObjectConverter.ObjectToBytes(value, vFormatter);
            ISpaceBlock vBlock = vManager.GetBlock(vHead[index]);
            // A block too small for the new data is released and replaced, e.g. capacity 100 with
            // 120 bytes moves to a new position; otherwise it is overwritten in place.
            if(vBlock.Header.Capacity < vData.Length)
            {
              vManager.Release(vBlock);
              vBlock = vManager.Allocate(vData.Length);
              vBlock.SetData(vData);
              vHead[index] = vBlock.Position;
            }
            else
              vBlock.SetData(vData);
          }
          vDirty = true;
        }
      }
    }
    #endregion

    #region ICollection Members

    public void CopyTo(Array array, int index)
    {
      lock(this)
      {
        // Every element goes through the indexer, so each one is deserialized from the body.
        for(int vIndex = 0; vIndex < Count; vIndex++)
          array.SetValue(this[vIndex], index + vIndex);
      }
    }

    public int Count
    {
      get { return vHead.Count; }
    }

    public bool IsSynchronized
    {
      get { return false; }
    }

    public object SyncRoot
    {
      get { return this; }
    }

    #endregion

    #region IEnumerable Members

    public IEnumerator GetEnumerator()
    {
      return new BigListEnumerator(this);
    }

    #endregion
  }
}
