/*
 * Holds the script-generation and window settings as public fields, with defaults that apply until
 * something assigns them.
 */
namespace Ralrozo.Win.SqlDataToScript {
   public class ScriptOptions {
      public MakeScriptEnum MakeScript = MakeScriptEnum.MakeWhenSelectTable;
      public bool HasDeleteCommand = false;
      public bool HasDeleteCommandWithWhere = false;
      public bool ConfirmWhenOverRowCount = true;
      public int ConfirmRowCount = 3000;
      public bool MinimizeHideWindow = false;
      public bool TopWindow = false;
   }
}
