/*
 * Defines a label input, tagged "Label", that carries only a name and a visibility flag and is
 * visible by default.
 */
namespace PritaNoPlugin.Inputs
{
    public class PritaNoLabel : IPritaNoInput
    {
        public string InputType
        {
            get
            {
                return "Label";
            }
        }
        public string Name { get; set; }
        public bool IsVisible { get; set; } = true;

        public PritaNoLabel(string name)
        {
            Name = name;
        }
    }
}
