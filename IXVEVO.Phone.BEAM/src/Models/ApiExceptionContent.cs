namespace IXVEVO.Phone.BEAM.Models
{
    /// <summary>
    /// The body the key server sends with an error: {"ErrorCode": n}.
    /// </summary>
    public class ApiExceptionContent
    {
        public int ErrorCode { get; set; }
    }
}
