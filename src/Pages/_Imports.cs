/*
 * Marks an empty class with the MainLayout layout; Execute does nothing.
 */
using Microsoft.AspNetCore.Components;
using Quepland.Shared;

namespace Quepland.Pages {
  [Layout(typeof(MainLayout))]
  public class _Imports {
      protected void Execute() {}
  }
}
