// Namespaces the sources import (using lines) while declaring no type in them.

namespace CSBillingDataLibrary
{
}

namespace CSCommon
{
}

namespace CSCommon.lang
{
}

namespace CSCommonLib
{
}

namespace CSCommonlib
{
}

namespace CSConstLibrary
{
}

namespace CSDataLibraryUnity
{
}

namespace CSFramework
{
}

namespace CSFramework.Define
{
}

namespace CSInformation
{
}

namespace CSNetwork
{
}

namespace CSProtocol
{
}

namespace CSUnitySystem
{
}

namespace ClientCommon
{
}

namespace Com.Glee.IO
{
}

namespace CryptoTools
{
}

namespace CuteSouls
{
}

namespace Daikon.ExtensionMethod
{
}

namespace EventHandlerClass
{
}

namespace GameDataEnum
{
}

namespace GameDataExtension
{
}

namespace GameMessage
{
}

namespace HUDSystem
{
}

namespace Milabex
{
}

namespace NetWorkCachingNamespace
{
}

namespace PacketDoc
{
}

namespace PaperioTab
{
}

namespace ProjectDG
{
}

namespace Protocol
{
}

namespace QUEST_INFO
{
}

namespace SettingData
{
}

namespace StageHelper
{
}

namespace SystemEx
{
}

namespace UserItem
{
}

namespace d6softs
{
}
