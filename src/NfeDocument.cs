/*
 * Plain data holder: four settable values and an XmlDocument, with no logic or validation of its
 * own.
 */
using System.Xml;

namespace Beltaro.FastSeller.Gerador
{
  public class NfeDocument
  {
    public string chaveNfe { get; set; }

    public int iModeloFiscal { get; set; }

    public string tagRetorno { get; set; }

    public string sStatusNfe { get; set; }

    public XmlDocument xmlNfe { get; set; }
  }
}
