/*
 * Affinity result; NotEnoughData is the zero value, so it is the default.
 */
namespace Logiciel_Assistant_LOL.Services
{
    public enum AffinityVerdict { NotEnoughData, Affine, NotAffine }
}
