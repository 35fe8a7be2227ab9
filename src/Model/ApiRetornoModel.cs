namespace Beltaro.FastSeller.Gerador.Model
{
    /// <summary>
    /// Reply of the portal's API after a file upload.
    /// </summary>
    public class ApiRetornoModel
    {
        public string clientId { get; set; }
    }
}
