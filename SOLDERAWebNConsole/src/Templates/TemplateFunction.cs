namespace SOLDERA.Web.Templates
{
    /// <summary>
    /// A function that templates call by name, such as {{NoHTML item.Name}}. It gets the call's
    /// arguments and returns the text to write; the text is written as it is, not HTML-escaped.
    /// </summary>
    public delegate object TemplateFunction(object[] args);
}
