// Stand-in for the COM licence decoder (idscomLib) that RegistCipher calls. It decodes nothing
// and always refuses, so the licence check stays in force.
namespace idscomLib
{
    public class Core
    {
        public string mb71(string cipher)
        {
            throw new System.InvalidOperationException("授权解码组件不可用");
        }
    }
}
