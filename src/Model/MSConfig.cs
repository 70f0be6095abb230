using System;
using System.Collections.Specialized;
using System.Configuration;

namespace JALVINO.Mall.Service.Model
{
    /// <summary>
    /// 配置：宿主 App.config 中 appSettings 的可写副本，以及从中读取的店铺参数
    /// </summary>
    public static class MSConfig
    {
        /// <summary>
        /// appSettings 的副本，可在运行时修改
        /// </summary>
        public static NameValueCollection Settings { get; } = new NameValueCollection(ConfigurationManager.AppSettings);

        /// <summary>
        /// 是否调用测试环境
        /// </summary>
        public static bool IsTest { get; set; } = "true".Equals(Settings["IsTest"], StringComparison.OrdinalIgnoreCase);

        public static string ShopId { get; set; } = Settings["ShopId"];

        public static string BranchNo { get; set; } = Settings["BranchNo"];

        /// <summary>
        /// AES 密钥（16 位）
        /// </summary>
        public static string PrivateKey { get; set; } = Settings["PrivateKey"];

        /// <summary>
        /// AES 向量（16 位）
        /// </summary>
        public static string IV { get; set; } = Settings["IV"];
    }
}
