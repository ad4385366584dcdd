using System;

namespace Ralrozo.Utility.DatabaseEx {
   /// <summary>
   /// Execute exception notifying event handler.
   /// </summary>
   public delegate void DatabaseExecExceptionEventHandler(object sender, Exception e);
}
