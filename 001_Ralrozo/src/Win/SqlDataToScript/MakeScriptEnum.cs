namespace Ralrozo.Win.SqlDataToScript {
    /// <summary>
    /// 生成脚本的方式
    /// </summary>
    public enum MakeScriptEnum {
        
        /// <summary>
        /// 选择表名时生成
        /// </summary>
        MakeWhenSelectTable,
        
        /// <summary>
        /// 刷新时生成
        /// </summary>
        MakeWhenRefresh,
    }
}
