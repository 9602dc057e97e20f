/*
 * Attribute with no fields or arguments, so it carries no data beyond being applied.
 */
using System;

namespace SyriRel.Annotations
{
    public class DomainAnnotation : Attribute
    {
        public DomainAnnotation() {}
    }
}
