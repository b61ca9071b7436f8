using System;
using System.IO;
using System.Xml;

namespace Pritatec.Setup.Core.Utils
{
    /// <summary>
    /// Utilizado pelo DevOps para não precisar ficar atualizando as URLs quando é subido o instalador para produção
    /// </summary>
    public class ArquivoDevOps
    {
        /// <summary>
        /// Reads the URL from Temp\arquivo_devops.xml at the root of the drive the app runs from,
        /// for example C:\Temp\arquivo_devops.xml. Returns null when the file, element or attribute
        /// is missing, or on any error.
        /// </summary>
        public string CarregarUrlApiControleDeVersao()
        {
            try
            {
                string filePath = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory) + @"Temp\arquivo_devops.xml";
                if (!File.Exists(filePath))
                {
                    return null;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filePath);
                return xmlDoc.GetElementsByTagName("conexao")[0]?.Attributes["apiAtualizacaoUrl"]?.Value;
            }
            catch
            {
                return null;
            }
        }
    }
}
