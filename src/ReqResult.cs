//请求返回结果，在请求回调时返回;
///结果为0说明请求成功，否则失败.
///如果成功时可获得res，为一个JsonTree;
public class ReqResult
{    
    /// <summary>
    /// Stores the error text and JSON payload as given.
    /// </summary>
    public ReqResult(string error, JsonTree res){
        this.error = error;
        this.res = res;        
    }
    // 错误信息
    public string error;
    //请求返回的json数据;
    public JsonTree res;
}
