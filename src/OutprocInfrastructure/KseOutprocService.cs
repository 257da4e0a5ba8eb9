/*
 * Starts the out-of-process service host. It passes the container creators, a lite container
 * factory built from the override file name, the module resolution path, a short service name and
 * a display name to OutprocService.Run, then reports a successful exit.
 */
using Enterprise.Common;
using Enterprise.Common.LiteContainer;
using Enterprise.Common.OutprocInfrastructure;

namespace BusinessRules.Scanning.OutprocInfrastructure
{
    public static class KseOutprocService
    {
        /// <summary>
        /// Runs this instance.
        /// </summary>
        public static void Run<TCommonContainer>(ContainerCreatorsHolder<TCommonContainer> containerCreators,
            string overrideContainerFileName, string modulesResolutionRelativePath,
            [NullIsOk] string outprocBasesRelativePath = null) where TCommonContainer : IOutprocServiceContainerDeclaration
        {
            // outprocBasesRelativePath may be null, which is the default.
            OutprocService.Run(containerCreators,
             new OutprocServiceLiteContainerFactory(overrideContainerFileName),
                 modulesResolutionRelativePath, "KSE", "Daldario Security for Exchange Servers", outprocBasesRelativePath);
            // Reached only after Run returns without throwing.
            OutprocService.SuccessfulExit();
        }
    }
}
