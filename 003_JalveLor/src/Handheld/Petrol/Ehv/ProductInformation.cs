using System.Xml.Serialization;

namespace JalveLor.Handheld.Petrol.Ehv {
}
