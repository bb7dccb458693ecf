/*
 * Holds a module id and a version. The id is upper-cased whenever it passes through ModuleId, and
 * after the parameterless constructor reading ModuleId throws until an id is set.
 */
namespace Licencas.Cliente.Api.Models
{
    public class Module
    {
        public Module() { }
        public Module(string moduleId, string version)
        {
            ModuleId = moduleId;
            this.version = version;
        }
        public string moduleId { get; set; }

        public string ModuleId
        {
            get => moduleId.ToUpper();
            set => moduleId = value.ToUpper();
        }
        public string version { get; set; }
    }
}
