// Stand-in for the native renderer bindings: the table of scene nodes behind the native handles.
// A handle is an unmanaged int (Marshal.AllocHGlobal) holding the node's index in this table.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Coin.OpenInventor.Draggers;

namespace Coin.OpenInventor
{
    /// <summary>A node: its handle, user data, children and visibility.</summary>
    internal class SoRecord
    {
        public IntPtr Handle;
        public IntPtr Data;
        public bool Visible = true;
        public readonly List<SoRecord> Children = new List<SoRecord>();
    }

    /// <summary>A part instance read from a model file, with its PMI separator as only child.</summary>
    internal class PartRecord : SoRecord
    {
        public int Id;
        public string File;
        public string Colour;
        public double[] Transform = new double[12];
        public bool Highlighted;
        public bool Transparent;
        public SoRecord Pmi;
    }

    /// <summary>A camera: 1 perspective, 2 orthographic; it looks along Direction at the focal
    /// point FocalDistance in front of Position.</summary>
    internal class CameraRecord : SoRecord
    {
        public int Type = 1;
        public float[] Position = { 0, 0, 10 };
        public float[] Direction = { 0, 0, -1 };
        public float[] Up = { 0, 1, 0 };
        public float FocalDistance = 10;

        public void CopyFrom(CameraRecord from)
        {
            Type = from.Type;
            Position = (float[])from.Position.Clone();
            Direction = (float[])from.Direction.Clone();
            Up = (float[])from.Up.Clone();
            FocalDistance = from.FocalDistance;
        }
    }

    internal class ViewerRecord : SoRecord
    {
        public IntPtr Window;
        public SoRecord Scene;
        public CameraRecord Camera;
        public bool Feedback;
        public bool Seek;
        public int ViewingMode;
        public float LightIntensity = 1;
        public float[] HighlightColour = { 1, 0, 0 };
        public float[] BackgroundColours = { 0.81f, 0.91f, 1, 0.53f, 0.81f, 0.98f };
        public SoEventCallback EventCallback;
        public SoManipCallback ManipCallback;
    }

    internal static unsafe class SceneTable
    {
        private static readonly List<SoRecord> _records = new List<SoRecord>();

        internal static T* Add<T>(SoRecord record) where T : unmanaged
        {
            int* handle = (int*)Marshal.AllocHGlobal(sizeof(int));
            lock (_records)
            {
                *handle = _records.Count;
                _records.Add(record);
            }
            record.Handle = new IntPtr(handle);
            return (T*)handle;
        }

        /// <summary>The record behind a handle; null for a null handle or one of another kind.</summary>
        internal static R Get<R>(void* handle) where R : SoRecord
        {
            if (handle == null)
                return null;
            lock (_records)
            {
                return _records[*(int*)handle] as R;
            }
        }
    }
}
