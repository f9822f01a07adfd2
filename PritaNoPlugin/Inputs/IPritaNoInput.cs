/*
 * Common shape of plugin inputs: a type tag, a name and a visibility flag.
 */
namespace PritaNoPlugin.Inputs
{
    public interface IPritaNoInput
    {
        string InputType { get; }
        string Name { get; set; }
        bool IsVisible { get; }
    }
}
