/*
 * Marks data as sent, received, or neither, where None means no direction.
 */
namespace AsyncATModem {
    enum DataDirection { Sended, Received, None }
}
