using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A field of a form, as cached per form.
    /// </summary>
    public class DTO_FormField
    {
    }
}
