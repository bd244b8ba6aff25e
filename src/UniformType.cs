/*
 * Serializable enum naming uniform parts: Jersery, Pant, Stripe and Accent.
 */
using System;

[Serializable]
public enum UniformType
{
    Jersery,
    Pant,
    Stripe,
    Accent
}
