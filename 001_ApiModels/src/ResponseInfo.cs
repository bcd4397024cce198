/*
 * Generic result wrapper: a success flag that defaults to false, error texts and an id, with
 * ResponseInfo<T> adding a typed Data payload.
 */
namespace ApiModels
{
    public class ResponseInfo<T> : ResponseInfo
    {
        public T Data { get; set; }
    }

    public class ResponseInfo
    {
        public bool IsSuccess { get; set; } = false;
        public string DetailedError { get; set; }
        public string ErrorInfo { get; set; }
        public string IDVal { get; set; }
    }
}
