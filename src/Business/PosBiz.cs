/*
 * Copies the shop id, AES key and IV from system_param into MSConfig, replacing the App.config
 * values.
 */
using JALVINO.Mall.Service.Model;

namespace JALVINO.Mall.Service.Business
{
    /// <summary>
    /// POS 系统参数
    /// </summary>
    public class PosBiz
    {
        private DBAccess _access;

        public PosBiz(DBAccess access)
        {
            _access = access;
        }

        /// <summary>
        /// 从系统参数表读取店铺ID、密钥和向量到 MSConfig；密钥和向量都有时为 true
        /// </summary>
        public bool LoadSystemParam()
        {
            var shopId = GetParam("ShopId");
            var key = GetParam("PrivateKey");
            var iv = GetParam("IV");
            if (!string.IsNullOrEmpty(shopId)) MSConfig.ShopId = shopId;
            // The key and IV are replaced only as a pair; on false, MSConfig keeps its earlier
            // values.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(iv)) return false;
            MSConfig.PrivateKey = key;
            MSConfig.IV = iv;
            return true;
        }

        private string GetParam(string key)
        {
            using (var command = _access.Command("select param_value from system_param where param_key = @p0", key))
            {
                // No row gives null and a NULL column gives DBNull; as string turns both into
                // null.
                return command.ExecuteScalar() as string;
            }
        }
    }
}
