/*
 * Exposes a shared LiteDBContext for ConfiguracionesApp records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class ConfiguracionesAppDAO : LiteDBContext<ConfiguracionesApp>
    {
        public static ConfiguracionesAppDAO Instance { get; } = new ConfiguracionesAppDAO();
    }
}
