/*
 * Two scene edit kinds: Visual is zero and Scene is one.
 */
namespace Torrino.Shared.Video;

public enum SceneEditType
{
    Visual = 0,
    Scene

}
