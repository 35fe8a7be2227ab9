namespace Beltaro.FastSeller.Gerador.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Classe de recursos fortemente tipada para Properties\Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Beltaro.FastSeller.Gerador.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Script que cria a tabela LX_CONFIG_INTEGRACAO_FAST_SELLER quando ela não existe.
        /// </summary>
        internal static string CREATE_LX_CONFIG_INTEGRACAO_FAST_SELLER
        {
            get { return ResourceManager.GetString("CREATE_LX_CONFIG_INTEGRACAO_FAST_SELLER", Culture); }
        }

        /// <summary>
        /// Script que recria a procedure LX_FAST_SELLER_GERA_CSV_ESTOQUE.
        /// </summary>
        internal static string CREATE_LX_FAST_SELLER_GERA_CSV_ESTOQUE
        {
            get { return ResourceManager.GetString("CREATE_LX_FAST_SELLER_GERA_CSV_ESTOQUE", Culture); }
        }
    }
}
