// Namespaces the files import (using XMLog; using ModuleArt;) that hold none of the types this code uses.
namespace XMLog
{
}

namespace ModuleArt
{
}
