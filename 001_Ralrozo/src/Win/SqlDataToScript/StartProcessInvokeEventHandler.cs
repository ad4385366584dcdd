namespace Ralrozo.Win.SqlDataToScript {
    
    
    /// <summary>
    /// 启动进程调用事件
    /// </summary>
    /// <param name="fileName">文件地址</param>
    public delegate void StartProcessInvokeEventHandler(string fileName);
}
