/*
 * Queues file paths in a static list created on first Add; CleanUp tries to delete each one and
 * removes only those that succeeded, so failures stay queued for a later call.
 */
using System;
using System.Collections.Generic;

namespace SyraTro.Data.Query
{
 public class PdfGarbage
 {
  static private List<String> garbageFiles;

  static internal void Add(String fileName)
  {
   if (garbageFiles == null)
   {
    garbageFiles = new List<String>();
   }
   garbageFiles.Add(fileName);
  }

  static internal void CleanUp()
  {
   if (garbageFiles != null)
   {
    // Successes are collected here because removing from garbageFiles inside its own foreach would
    // throw.
    List<String> deleted = new List<String>();
    foreach (var file in garbageFiles)
    {
     try
     {
      System.IO.File.Delete(file);
      deleted.Add(file);
     }
     catch
     {
      continue;
     }
    }
    // Remove what has been deleted
    try
    {
     foreach (var file in deleted)
     {
      garbageFiles.Remove(file);
     }
    }
    catch
    {
    }
   }
  }
 }
}
