/*
 * Builds one slot's configuration section as text lines: a header, the module ID, four-digit hex
 * firmware, then a commented line for each stored auto-configuration command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LANNOTRA
{
  public static partial class OffLineIO
  {
    public static List<String> IOConfigComment(int slot, CIO io)
    {
      List<String> contents = new List<string>();
      String id = io.module.ID;
      // An ID of a single space or "Empty" marks an unoccupied slot, which returns an empty list.
      if (id != " " && id != "Empty")
      {
        if (io.isRemote) contents.Add("[R" + slot.ToString() + " Configurations]");
        else contents.Add("[Slot" + slot.ToString() + " Configurations]");


        contents.Add("ID=" + id);
        contents.Add("Firmware=" + String.Format("{0:X4}h", Utility.ToFirmware(io.module.Firmware)));

        // Titles are read at the same index as commands, so each slot's title list needs at least
        // as many entries.
        for (int i = 0; i < AutoConfigCmd[slot].Count; i++)
        {
          String sAuCmd = AutoConfigCmd[slot][i];
          String sAuTitle = AutoConfigTitle[slot][i];
          String sAuCmdComment = GetOffLineCmdComments(io, sAuTitle, sAuCmd);
          contents.Add(sAuCmdComment);
        }
      }
      return contents;
    }
  }
}
