/*
 * Runs BWSginService as a Windows service by handing it to ServiceBase.Run from the process entry
 * point.
 */
using System.ServiceProcess;

namespace SginService
{
    static class Program
    {
        /// <summary>
        /// 服务的主入口点
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new BWSginService());
        }
    }
}
