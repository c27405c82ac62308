// Stand-in for the native renderer bindings: scene-graph building, part instances read from model
// files, their states, bounds and the camera placement.
using System;
using System.IO;
using System.Runtime.InteropServices;
using VSGLoadItemInfo;

namespace Coin.OpenInventor
{
    public static unsafe class SoNodeUtilities
    {
        public static SoSeparator* CreateSeparator()
        {
            return SceneTable.Add<SoSeparator>(new SoRecord());
        }

        public static void AddChild(SoGroup* group, SoNode* child)
        {
            SceneTable.Get<SoRecord>(group).Children.Add(SceneTable.Get<SoRecord>(child));
        }

        public static void RemoveChild(SoGroup* group, SoNode* child)
        {
            SceneTable.Get<SoRecord>(group).Children.Remove(SceneTable.Get<SoRecord>(child));
        }

        public static void RemoveAllChildren(SoGroup* group)
        {
            SceneTable.Get<SoRecord>(group).Children.Clear();
        }

        public static int GetNumChildren(SoGroup* group)
        {
            return SceneTable.Get<SoRecord>(group).Children.Count;
        }

        public static SoNode* GetChild(SoGroup* group, int index)
        {
            return (SoNode*)SceneTable.Get<SoRecord>(group).Children[index].Handle;
        }

        /// <summary>The first part instance directly under root with this id, or null.</summary>
        public static SoSeparator* GetTopLevelPartInstanceSeparatorById(SoSeparator* root, int id)
        {
            foreach (SoRecord child in SceneTable.Get<SoRecord>(root).Children)
            {
                PartRecord part = child as PartRecord;
                if (part != null && part.Id == id)
                    return (SoSeparator*)part.Handle;
            }
            return null;
        }

        public static SoSeparator* GetPartInstancePmiSeparator(SoSeparator* part)
        {
            PartRecord record = SceneTable.Get<PartRecord>(part);
            return record == null ? null : (SoSeparator*)record.Pmi.Handle;
        }

        public static int GetPartInstanceId(SoSeparator* part)
        {
            return SceneTable.Get<PartRecord>(part).Id;
        }

        public static void SetVisibility(SoNode* node, bool visible)
        {
            SoRecord record = SceneTable.Get<SoRecord>(node);
            if (record != null)
                record.Visible = visible;
        }

        /// <summary>NativeDefines.PART_ flags of a part instance.</summary>
        public static int GetPartState(SoNode* part)
        {
            PartRecord record = SceneTable.Get<PartRecord>(part);
            return (record.Visible ? NativeDefines.PART_VISIBLE : 0)
                | (record.Highlighted ? NativeDefines.PART_HIGHLIGHTED : 0)
                | (record.Transparent ? NativeDefines.PART_TRANSPARENT : 0);
        }

        public static void SetPartState(SoNode* part, int flag, bool on)
        {
            PartRecord record = SceneTable.Get<PartRecord>(part);
            if (flag == NativeDefines.PART_VISIBLE)
                record.Visible = on;
            else if (flag == NativeDefines.PART_HIGHLIGHTED)
                record.Highlighted = on;
            else if (flag == NativeDefines.PART_TRANSPARENT)
                record.Transparent = on;
        }

        /// <summary>12 values: the 3x3 rotation, then the position.</summary>
        public static void SetTransform(SoSeparator* part, double* transform)
        {
            PartRecord record = SceneTable.Get<PartRecord>(part);
            for (int t = 0; t < 12; t++)
                record.Transform[t] = transform[t];
        }

        /// <summary>Writes min x, y, z then max x, y, z. The geometry of a model file is not read
        /// here, so a part's bounds are its position.</summary>
        public static void GetBoundingBox(SoNode* part, float* box)
        {
            PartRecord record = SceneTable.Get<PartRecord>(part);
            for (int b = 0; b < 6; b++)
                box[b] = (float)record.Transform[9 + b % 3];
        }

        public static LoadInfo* CreateLoadInfo(int id, char* fileName, double* transform, bool showOnLoad, char* colour)
        {
            LoadInfo* info = (LoadInfo*)Marshal.AllocHGlobal(sizeof(LoadInfo));
            info->id = id;
            info->fileName = fileName == null ? null : (char*)Marshal.StringToHGlobalUni(new string(fileName));
            info->colour = colour == null ? null : (char*)Marshal.StringToHGlobalUni(new string(colour));
            info->showOnLoad = showOnLoad ? 1 : 0;
            for (int t = 0; t < 12; t++)
                info->transform[t] = transform == null ? (t % 4 == 0 && t < 9 ? 1 : 0) : transform[t];
            return info;
        }

        public static void DeleteLoadInfo(LoadInfo* info)
        {
            Marshal.FreeHGlobal(new IntPtr(info->fileName));
            Marshal.FreeHGlobal(new IntPtr(info->colour));
            Marshal.FreeHGlobal(new IntPtr(info));
        }

        /// <summary>Reads the model file into a new part instance placed by the load's transform,
        /// or returns null when the file cannot be read or holds nothing.</summary>
        public static SoSeparator* ReadPartInstance(LoadInfo* info)
        {
            string file = new string(info->fileName);
            byte[] model;
            try
            {
                model = File.ReadAllBytes(file);
            }
            catch (Exception)
            {
                return null;
            }
            if (model.Length == 0)
                return null;

            PartRecord part = new PartRecord();
            part.Id = info->id;
            part.File = file;
            part.Colour = info->colour == null ? null : new string(info->colour);
            part.Visible = info->showOnLoad != 0;
            part.Pmi = new SoRecord();
            SceneTable.Add<SoSeparator>(part.Pmi);
            part.Children.Add(part.Pmi);
            SoSeparator* separator = SceneTable.Add<SoSeparator>(part);
            SetTransform(separator, info->transform);
            return separator;
        }

        /// <summary>Moves the camera so that it looks at the point from its focal distance.</summary>
        public static void SetCameraFocalPoint(SoCamera* camera, float x, float y, float z)
        {
            CameraRecord record = SceneTable.Get<CameraRecord>(camera);
            float[] point = { x, y, z };
            for (int c = 0; c < 3; c++)
                record.Position[c] = point[c] - record.Direction[c] * record.FocalDistance;
        }

        /// <summary>Turns the camera about its focal point to the given direction and up vector.</summary>
        public static void SetCameraOrientation(SoCamera* camera, float* direction, float* up)
        {
            CameraRecord record = SceneTable.Get<CameraRecord>(camera);
            float[] focal = new float[3];
            for (int c = 0; c < 3; c++)
            {
                focal[c] = record.Position[c] + record.Direction[c] * record.FocalDistance;
                record.Direction[c] = direction[c];
                record.Up[c] = up[c];
            }
            SetCameraFocalPoint(camera, focal[0], focal[1], focal[2]);
        }
    }
}
