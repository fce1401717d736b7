// UIChangeName and UIComment import this namespace; nothing of it is used.
namespace GameData
{
}
