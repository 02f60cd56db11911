/*
 * Records and restores splat texture pixels for undo and redo. RecordState must run before an
 * edit: it pushes a full pixel snapshot and clears redo. RecordActionEnd, run after the edit, XORs
 * that snapshot with the new pixels, so the stored entry becomes the per-byte difference between
 * before and after. Undo and Redo XOR the current pixels with a popped difference, which yields
 * the other state, and then move that difference to the opposite stack.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TerraBrush.Undo
{
    [Serializable]
    public class UndoManager
    {
        [SerializeField]
        private Texture2D[] splatmaps;

        [SerializeField]
        private SplatmapStack undoStack;

        [SerializeField]
        private SplatmapStack redoStack;

        [SerializeField]
        private TerraBrush instance;

        public bool CanUndo
        {
            get
            {
                return undoStack.Count > 0;
            }
        }

        public bool CanRedo
        {
            get
            {
                return redoStack.Count > 0;
            }
        }

        public UndoManager(TerraBrush instance, Texture2D[] splatmaps)
        {
            this.splatmaps = splatmaps;
            this.instance = instance;
            undoStack = new SplatmapStack();
            redoStack = new SplatmapStack();
        }

        public void RecordState()
        {
            undoStack.Push(GetState());
            redoStack.Clear();
        }

        public void RecordActionEnd()
        {
            // Peek returns the pushed arrays themselves, so XORing in place turns the top entry
            // into a difference: a byte of 120 before and 200 after is stored as 120^200, and
            // 200^(120^200) gives back 120.
            XorAll(undoStack.Peek(), GetState());
        }

        public void Undo()
        {
            RestoreState(undoStack, redoStack);
        }

        public void Redo()
        {
            RestoreState(redoStack, undoStack);
        }

        private void RestoreState(FixedSizeStack<SplatmapArray> stackToRemove, FixedSizeStack<SplatmapArray> stackToAdd)
        {
            if (stackToRemove.Count <= 0)
            {
                return;
            }
            
            Splatmap[] currentState = GetState();                    
            Splatmap[] state = stackToRemove.Pop();
            stackToAdd.Push(state);
            // The difference is pushed unchanged because XOR with it works in both directions.
            // Only currentState is modified, and it becomes the restored pixels.
            XorAll(currentState, state);

            for (var i = 0; i < splatmaps.Length; i++)
            {
                splatmaps[i].SetPixels32(currentState[i]);
                splatmaps[i].Apply(true);
            }
            instance.RefreshBasemaps();
        }

        /// <summary>
        /// Lengths come from original, so both snapshots need the same texture count and pixel
        /// counts per texture.
        /// </summary>
        private static void XorAll(Splatmap[] original, Splatmap[] newState)
        {
            for (int i = 0; i < original.Length; i++)
            {
                for (int j = 0; j < original[i].data.Length; j++)
                {
                    original[i][j] = Xor(original[i][j], newState[i][j]);
                }
            }
        }

        private Splatmap[] GetState()
        {
            return splatmaps.Select(t => new Splatmap
            {
                data = t.GetPixels32()
            }).ToArray();
        }

        private static Color32 Xor(Color32 a, Color32 b)
        {
            a.r ^= b.r;
            a.g ^= b.g;
            a.b ^= b.b;
            a.a ^= b.a;
            return a;
        }
    }
}
