namespace Template
{
    /// <summary>
    /// The initialiser of a template game that brings no game manager of its own.
    /// </summary>
    public class TemplateInitialiser : BaseTemplateInitialiser
    {
    }
}
