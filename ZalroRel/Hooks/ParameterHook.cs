/*
 * Applies a hook's Hide and/or Disable action to a ParItem, optionally limited to listed firmware
 * versions. Because HookAction is a Flags enum serialized by name, one hook can carry both
 * actions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ZalroRel.ViewModels.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZalroRel.Hooks
{
    public class ParameterHook
    {
        public string ParameterName { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [Flags]
        public enum HookAction
        {
            Hide = 1,
            Disable = 2,
        }
        public HookAction Action { get; set; }

        public List<string> FirmwareList { get; set; }

        public void Execute(string VersionInfo, ParItem Parameter)
        {
            // Returns without acting when there is no parameter, or when a non-empty FirmwareList
            // lacks VersionInfo. A null or empty list applies the hook whatever the version.
            if ((Parameter == null) || ((FirmwareList != null) && (FirmwareList.Count > 0) && (!FirmwareList.Contains(VersionInfo))))
                return;

            if(Action.HasFlag(HookAction.Disable))
            {
                Parameter.IsEnabled = false;
            }

            if(Action.HasFlag(HookAction.Hide))
            {
                Parameter.Visibility = Visibility.Hidden;
            }
        }
    }
}
