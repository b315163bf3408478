/*
 * Wraps one dialog's display info and wires its buttons to Electron IPC. Each instance takes a
 * process-wide unique id and builds per-button channel names from it. Messages on those channels
 * go to the OnClick callback with the id, the button and the string argument. Listeners registered
 * in the constructor stay registered until RemoveListeners is called.
 */
using Lanrafen.Commons.Models.Protocols.Social;
using ElectronNET.API;
using System;
using System.Threading;

namespace Lanrafen.Launcher.Models
{
    public class DialogModel
    {
        /// <summary>
        /// Counter shared by all instances; Interlocked.Increment makes the first id 1 and keeps
        /// ids distinct even when dialogs are built on several threads.
        /// </summary>
        private static int AllId;
        private readonly int _id;
        private DialogDisplayInfo _displayInfo;
        
        
        public Action<int, DialogButtonSelect,string> OnClick;

        public int Id { get { return _id; }}
			
        

        private readonly string dialogSelectPrefix = "DialogButtonSelect";
        
        public string IpcOkMethod {
            // For Id 3 this gives DialogButtonSelect_Ok_3, so the channels of different dialogs
            // never collide.
            get { return string.Format("{0}_{1}_{2}",dialogSelectPrefix, DialogButtonSelect.Ok.ToString() , Id); }
        }
        public string IpcCancelMethod {
            get { return string.Format("{0}_{1}_{2}",dialogSelectPrefix, DialogButtonSelect.Cancel.ToString() , Id); }
        }

        public string IpcChangeMethod {
            get { return string.Format("{0}_{1}_{2}",dialogSelectPrefix, DialogButtonSelect.Change.ToString() , Id); }
        }

        public DialogDisplayInfo displayInfo {
            get { return _displayInfo; }
        }
        public DialogModel(DialogDisplayInfo info)
        {
            _id = Interlocked.Increment(ref AllId);
            _displayInfo = info;

            // OnClick must be assigned before the renderer sends on these channels, and the
            // argument must be a string or the cast throws.
            Electron.IpcMain.On(IpcOkMethod, (args) =>
            {
                OnClick(Id, DialogButtonSelect.Ok,(string)args);
            });

            Electron.IpcMain.On(IpcCancelMethod, (args) =>
            {
                OnClick(Id, DialogButtonSelect.Cancel,(string)args);
            });

            // Only directory-select dialogs get a Change channel.
            if (info.type == DialogType.DirectorySelect)
            {
                Electron.IpcMain.On(IpcChangeMethod, (args) =>
                {
                    OnClick(Id, DialogButtonSelect.Change,(string)args);
                });
            }
        }
        public void RemoveListeners()
        {
            Electron.IpcMain.RemoveAllListeners(IpcOkMethod);
            Electron.IpcMain.RemoveAllListeners(IpcCancelMethod);
            if (_displayInfo.type == DialogType.DirectorySelect)
            {
                Electron.IpcMain.RemoveAllListeners(IpcChangeMethod);
            }
        }

        /// <summary>
        /// Stays int.MinValue until a window id is assigned.
        /// </summary>
        public int WindowId { get; set; } = int.MinValue;


        public void SetCheckBoxDisp(bool on)
        {
            _displayInfo.type = on ?  DialogType.CheckBoxOn : DialogType.CheckBoxOff;
        }
    }
    
}
