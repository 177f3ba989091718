using UnityEngine;
using pellaNo.Manager;

/*! \brief Implements game specific functionality for AWS Manager
 * 	\ingroup ImplementationRef
 *
 *  \sa pellaNo.gtAWSManager
 */
public class AWSManager : gtAWSManager
{

}
