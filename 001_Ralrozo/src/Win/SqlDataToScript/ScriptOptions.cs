namespace Ralrozo.Win.SqlDataToScript {
   /// <summary>
   /// Making script include delete command or not.
   /// </summary>
   public enum MakeScriptEnum {
      /// <summary>
      /// Make script with delete command together, when user select table name.
      /// </summary>
      MakeWhenSelectTable = 0,
      /// <summary>
      /// Make script without delete command, even with checking InsertOrUpdateWithDeleteCommand button.
      /// </summary>
      MakeWhenSelectSqlTextBox = 1,
   }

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
