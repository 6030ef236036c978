/*
 * Pairs a Name with a Code string and has no behavior.
 */
namespace wellevia.Data
{
    public class Language
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
