using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace CommonUtils
{
    /// <summary>
    /// Reads the name and version of the calling assembly and of each assembly it references,
    /// flagging those that carry InternalAssemblyAttribute with a value of true.
    /// </summary>
    public class AssemblyUtils
    {
        #region Custom Classes (Named: ".....Details")

        /// <summary>
        /// A container for the "AssemblyData" object with a list of the referenced "AssemblyData" objects.
        /// </summary>
        public class AssemblyDetails
        {
            /// <summary>
            /// Data information about the assembly.
            /// </summary>
            public AssemblyData AssemblyData { get; set; }

            /// <summary>
            /// A list of which assembly references are included in the parent assembly.
            /// </summary>
            public List<AssemblyData> ReferenceAssemblyData { get; set; }

            /// <summary>
            /// A list of referenced assemblies that are flagged as internal only.
            /// </summary>
            public List<AssemblyData> InternalReferenceAssemblyData => ReferenceAssemblyData?.Where(query => query.IsInternal).ToList();

            /// <summary>
            /// A list of referenced assemblies that are not flagged as internal only.
            /// </summary>
            public List<AssemblyData> ExternalReferenceAssemblyData => ReferenceAssemblyData?.Where(query => !query.IsInternal).ToList();
        }

        /// <summary>
        /// A structure of data about a specified dll.
        /// </summary>
        public class AssemblyData
        {
            /// <summary>
            /// The name of the assembly.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// The reported version of the assembly. This will either be the Informational or Assembly version, depending on build.
            /// </summary>
            public string Version { get; set; }

            /// <summary>
            /// If the assembly is flagged as internal only.
            /// </summary>
            public bool IsInternal { get; set; }
        }

        #endregion

        /// <summary>
        /// A custom attribute that can be added to the current assembly, which will alter gathering of assembly information.
        /// </summary>
        [AttributeUsage(AttributeTargets.Assembly)]
        public class InternalAssemblyAttribute : Attribute
        {
            public bool IsInternal { get; private set; }

            /// <summary>
            /// The flag is parsed as text with bool.TryParse, so "true" in any letter case sets it;
            /// any other text, including null, leaves it false without throwing.
            /// </summary>
            public InternalAssemblyAttribute(string isInternal)
            {
                if (bool.TryParse(isInternal, out var internalValue))
                {
                    IsInternal = internalValue;
                }
            }
        }

        /// <summary>
        /// Returns the data of the calling assembly.
        /// </summary>
        /// <returns></returns>
        public static AssemblyDetails GetCurrentAssemblyDetails()
        {
            // GetCallingAssembly reports the assembly that called this method, so moving this line
            // into a helper would make it report this library instead.
            var currentAssembly = Assembly.GetCallingAssembly();

            var data = new AssemblyDetails()
            {
                AssemblyData = GetAssemblyData(currentAssembly),
                ReferenceAssemblyData = new List<AssemblyData>(),
            };

            // Assembly.Load throws if a referenced assembly cannot be found or loaded, which makes
            // the whole call fail rather than skip that reference.
            foreach (var refAssembly in currentAssembly?.GetReferencedAssemblies() ?? new AssemblyName[0])
            {
                data.ReferenceAssemblyData.Add(GetAssemblyData(Assembly.Load(refAssembly)));
            }

            return data;
        }

        /// <summary>
        /// Returns the assembly data from a given assembly.
        /// </summary>
        /// <param name="assembly">The assembly to read from.</param>
        /// <returns></returns>
        public static AssemblyData GetAssemblyData(Assembly assembly)
        {
            if (assembly == null)
            {
                return null;
            }

            var assemblyName = assembly.GetName();

            var data = new AssemblyData()
            {
                Name = assemblyName.Name,
            };

            // The informational version is only used for assemblies flagged as internal; all
            // others always report the numeric assembly version.
            if (Attribute.GetCustomAttribute(assembly, typeof(InternalAssemblyAttribute)) is InternalAssemblyAttribute internalAssembly && internalAssembly.IsInternal)
            {
                data.IsInternal = true;
                var versionAttribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyInformationalVersionAttribute)) as AssemblyInformationalVersionAttribute;
                data.Version = !string.IsNullOrWhiteSpace(versionAttribute?.InformationalVersion) ? versionAttribute.InformationalVersion : assemblyName.Version.ToString();
            }
            else
            {
                data.Version = assemblyName.Version.ToString();
            }

            return data;
        }
    }
}
